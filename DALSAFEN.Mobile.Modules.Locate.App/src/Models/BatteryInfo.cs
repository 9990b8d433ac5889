/*
 * Reports battery charge by reading Battery.ChargeLevel on every access, a 0.0–1.0 fraction.
 */
#region Using Directives

using Xamarin.Essentials;

using DALSAFEN.Shared.Mobile.Framework.Common.Models;

#endregion

namespace DALSAFEN.Mobile.Modules.Locate.App.Models
{
    public class BatteryInfo : IBatteryInfo
    {
        public double ChargePercent => Battery.ChargeLevel;
    }
}
