using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.ValueConverters
{
    /// <summary>
    /// true to the Success colour, false to the Warning colour (application resources).
    /// </summary>
    public class IsSuccessColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Application.Current.Resources[value is bool b && b ? "Success" : "Warning"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
