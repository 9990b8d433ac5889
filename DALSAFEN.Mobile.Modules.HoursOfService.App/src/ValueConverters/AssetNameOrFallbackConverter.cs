using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// Shows the asset name, or the no-vehicle text when the entry has none.
    /// </summary>
    public class AssetNameOrFallbackConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string name && !string.IsNullOrWhiteSpace(name)
                ? name
                : Strings.UncertifiedLogs_NoAsset;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
