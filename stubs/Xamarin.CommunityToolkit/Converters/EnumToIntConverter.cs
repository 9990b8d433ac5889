// Stand-in for Xamarin.CommunityToolkit.Converters.EnumToIntConverter (Xamarin.CommunityToolkit package): an enum value to its number and back (e.g. a segment index).
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class EnumToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Enum ? System.Convert.ToInt32(value, culture) : throw new ArgumentException("Value should be an enum", nameof(value));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (!(value is int number) || !enumType.IsEnum || !Enum.IsDefined(enumType, number))
                throw new ArgumentException($"{value} is not a value of {targetType}", nameof(value));
            return Enum.ToObject(enumType, number);
        }
    }
}
