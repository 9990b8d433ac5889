/*
 * Reports whether a bound asset is the one last chosen on its page. It reads the selection state
 * from the SelectAssetViewModel of the page passed as the converter parameter.
 */
using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    public class IsAssetLastSelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is Page page &&
                page.BindingContext is SelectAssetViewModel pageModel)
            {
                // The comparison is by reference, and the result is false whenever the view model
                // hides the last selection.
                return pageModel.ShowLastSelectedItem && value == pageModel.LastSelectedItem;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
