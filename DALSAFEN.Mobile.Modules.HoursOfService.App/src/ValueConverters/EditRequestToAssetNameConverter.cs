using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// The vehicles named by the entries of an edit request, comma separated, or the no-vehicle
    /// text when none is named.
    /// </summary>
    public class EditRequestToAssetNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var names = (value as IDriverLogEditRequestGroup)?.Entries?
                .Select(entry => entry?.AssetName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct()
                .ToList();
            return names?.Any() == true ? string.Join(", ", names) : Strings.UncertifiedLogs_NoAsset;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
