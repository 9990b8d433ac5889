using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// Colours list rows alternately: the values are the row's item, the whole list, and the
    /// colours of even and odd rows.
    /// </summary>
    public class AlternateBackgroundColor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 4)
                return Color.Default;

            var index = 0;
            if (values[1] is IEnumerable list)
            {
                foreach (var item in list)
                {
                    if (Equals(item, values[0]))
                        break;
                    index++;
                }
            }

            var color = index % 2 == 0 ? values[2] : values[3];
            return color is Color ? color : Color.Default;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
