/*
 * Sends only events at Fatal or higher that carry an exception to Raygun, tagged with the level
 * name. Some exceptions are dropped first: socket, HTTP request, feature-not-enabled,
 * cancelled-task, GraphQL 401/403 errors, ArgumentExceptions about an invalid savePoint, and any
 * message mentioning a disconnect while fetching services. A static set of messages ensures each
 * distinct non-blank message is sent at most once per process.
 */
using GraphQL.Client.Http;
using Raygun4Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.Logging
{
    public class RaygunSink : ILoggingSink
    {
        /// <summary>
        /// Static, so shared by all instances. It is keyed only on message text, so different
        /// exception types with the same message count as one.
        /// </summary>
        static HashSet<string> _loggedExceptions = new HashSet<string>();

        public long MaxDailyLogFileSize { get; set; }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent.Level >= LogEventLevel.Fatal && logEvent.Exception != null)
            {
                // The is checks also match derived types of each excluded exception.
                if (logEvent.Exception is SocketException)
                {
                    return;
                }
                if (logEvent.Exception is HttpRequestException)
                    return;
                if (logEvent.Exception is FeatureNotEnabledException)
                    return;
                if (logEvent.Exception is TaskCanceledException)
                    return;
                if (logEvent.Exception is GraphQLHttpRequestException graphQLHttpRequestException)
                {
                    if (graphQLHttpRequestException.StatusCode == System.Net.HttpStatusCode.Unauthorized ||
                        graphQLHttpRequestException.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        return;
                }
                else if (logEvent.Exception is ArgumentException treatingSrcAsLocalSavePointException
                    && treatingSrcAsLocalSavePointException.Message.Contains("savePoint is not valid"))
                {
                    return;
                }
                if (logEvent.Exception.Message.Contains("disconnected while fetching services"))
                    return;
                // Blank messages are never recorded, so they are sent every time. A message is
                // recorded before sending, so it is not sent again even if this send fails.
                if (!string.IsNullOrWhiteSpace(logEvent.Exception.Message) && !_loggedExceptions.Add(logEvent.Exception.Message))
                    return;

                try
                {
                    // When RaygunClient.Current is null, nothing is sent.
                    RaygunClient.Current?.Send(
                    logEvent.Exception, new List<string>(new[] {
                        logEvent.Level.ToString()
                    }));
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.ToString());
                }
            }
        }
    }
}
