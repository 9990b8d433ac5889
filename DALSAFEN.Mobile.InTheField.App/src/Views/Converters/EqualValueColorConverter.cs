using System;
using System.Globalization;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App.Views.Converters
{
    /// <summary>
    /// Colours a settings option green ("Success") when it matches the current value, gray
    /// otherwise. Only DalsafenEnvironment and LogEventLevel pairs are compared; any other type, or
    /// a null or mismatched parameter, falls through to gray.
    /// </summary>
    public class EqualValueColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DalsafenEnvironment && parameter is DalsafenEnvironment) 
            {
                DalsafenEnvironment actual = (DalsafenEnvironment)value;
                DalsafenEnvironment expected = (DalsafenEnvironment)parameter;
                if (actual == expected)
                {
                    return Application.Current.Resources["Success"];
                }
            }
            // Both checks run in turn, so a matching environment returns before this; a
            // non-matching one still reaches the gray fallback.
            if (value is LogEventLevel && parameter is LogEventLevel)
            {
                LogEventLevel actual = (LogEventLevel)value;
                LogEventLevel expected = (LogEventLevel)parameter;
                if (actual == expected)
                {
                    return Application.Current.Resources["Success"];
                }
            }
            return Application.Current.Resources["Gray"];
        }

        /// <summary>
        /// One-way binding only; calling this throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
