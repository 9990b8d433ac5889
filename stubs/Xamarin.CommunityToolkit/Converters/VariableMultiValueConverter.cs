// Stand-in for Xamarin.CommunityToolkit.Converters.VariableMultiValueConverter (Xamarin.CommunityToolkit package): combines bound booleans (All: every one true, Any: one true, None: none true).
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class VariableMultiValueConverter : IMultiValueConverter
    {
        public MultiBindingCondition ConditionType { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return false;

            var trueCount = values.Count(value => value is bool b && b);
            switch (ConditionType)
            {
                case MultiBindingCondition.All:
                    return trueCount == values.Length;
                case MultiBindingCondition.Any:
                    return trueCount > 0;
                default:
                    return trueCount == 0;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
