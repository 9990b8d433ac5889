using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.ValueConverters
{
    /// <summary>
    /// The item's position in the list of the ListView given as ConverterParameter, counted from 1 (row numbers).
    /// </summary>
    public class ListIndexOfConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = (parameter as ListView)?.ItemsSource?.Cast<object>().ToList();
            var index = items?.IndexOf(value) ?? -1;
            return index < 0 ? string.Empty : (index + 1).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
