/*
 * Holds one labelled numeric value, used as a plain data carrier behind INamedCount.
 */
using DALSAFEN.Mobile.Modules.Safety.Common.Models;

namespace DALSAFEN.Mobile.Modules.Safety.Data.Api.DomainModels
{
    internal class DomainNamedCount : INamedCount
    {
        public string DisplayName { get; set; }
        public double Count { get; set; }
    }
}
