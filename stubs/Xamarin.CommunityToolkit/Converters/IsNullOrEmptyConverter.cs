// Stand-in for Xamarin.CommunityToolkit.Converters.IsNullOrEmptyConverter (Xamarin.CommunityToolkit package): true when the value is null, an empty text or an empty list.
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class IsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => IsNullOrEmpty(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        internal static bool IsNullOrEmpty(object value) =>
            value == null
            || (value is string text && text.Length == 0)
            || (value is IEnumerable list && !list.GetEnumerator().MoveNext());
    }
}
