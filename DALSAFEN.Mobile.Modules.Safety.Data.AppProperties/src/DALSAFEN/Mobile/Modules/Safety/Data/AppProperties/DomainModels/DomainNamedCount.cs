/*
 * Name and count pair copied from any INamedCount so it can be stored as JSON.
 */
using DALSAFEN.Mobile.Modules.Safety.Common.Models;

namespace DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.DomainModels
{
    internal class DomainNamedCount : INamedCount
    {
        public string DisplayName { get; set; }
        public double Count { get; set; }
        public DomainNamedCount()
        {

        }

        /// <summary>
        /// Copies both values; source must not be null.
        /// </summary>
        public DomainNamedCount(INamedCount source)
        {
            DisplayName = source.DisplayName;
            Count = source.Count;
        }
    }
}
