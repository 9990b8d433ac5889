/*
 * Loads the text of a .graphql file embedded as a resource named "<assembly
 * name>.GraphQueries.<queryName>.graphql". Any failure, such as a missing resource, is logged as a
 * warning and returns null.
 */
using System;
using System.IO;
using System.Reflection;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Shared.Mobile.Framework.GraphQL
{
    public static class GraphQLFileHelper
    {
        public static string GetQueryFromEmbeddedResource(string queryName, Assembly assembly = null)
        {
            try
            {
                // Without an explicit assembly, the assembly of the method calling this helper is
                // searched.
                assembly = assembly ?? Assembly.GetCallingAssembly();
                assembly.GetName();

                // For assembly "App.Core" and queryName "GetUsers", the resource name is
                // "App.Core.GraphQueries.GetUsers.graphql". A missing resource gives a null
                // stream, StreamReader throws, and the catch returns null.
                using (StreamReader reader = new StreamReader(
                    assembly.GetManifestResourceStream(
                        $"{assembly?.GetName()?.Name}.GraphQueries.{queryName}.graphql")))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error when gettting graph ql from emebbed resource");
                return null;
            }
        }
    }
}
