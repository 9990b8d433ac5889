/*
 * Holds the product, platform and version used to ask about an app version's status, and compares
 * queries by those three values.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Shared.Mobile.Framework.Queries
{
    /// <summary>
    /// Model used to query for app status on current version
    /// </summary>
    public class AppVersionStatusQuery : IAppVersionStatusQuery
    {
        public string Product { get; set; }
        public string Platform { get; set; }
        public string VersionNumber { get; set; }

        public override bool Equals(object otherQuery)
        {
            var appVersionStatusQuery = otherQuery as IAppVersionStatusQuery;
            // Any IAppVersionStatusQuery matches when all three strings are equal, using ordinal,
            // case-sensitive comparison; anything else, including null, falls back to reference
            // equality.
            if (appVersionStatusQuery != null)
            {
                return Product == appVersionStatusQuery.Product && Platform == appVersionStatusQuery.Platform &&
                       VersionNumber == appVersionStatusQuery.VersionNumber;
            }

            return base.Equals(otherQuery);
        }
    }
}
