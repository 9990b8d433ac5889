using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Extensions;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// True when the entry may be edited; the parameter (the list) tells whether compliance is
    /// enforced, which it is when the parameter says nothing.
    /// </summary>
    public class CanEditDriverLogEntryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isComplianceEnforced = (parameter as IComplianceEnforcementStatus)?.IsComplianceEnforced ?? true;
            return value is IDriverLogEntry entry && entry.CanEdit(isComplianceEnforced);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
