/*
 * Builds an image URL by putting the image server address from a shared static provider in front
 * of a bound relative path.
 */
using System;
using System.Globalization;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    public class RelativeImageLinkConverter : IValueConverter
    {
        public static IServiceUriProvider ServiceUriProvider { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If no provider has been set, the prefix is empty and the relative value comes back
            // as a plain string.
            return $"{ServiceUriProvider?.ImageServer}{value}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
