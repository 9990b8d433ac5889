 /*
  * Works out from the cell passed as the converter parameter whether a checkpoint has a selected
  * dependency response and dependencies to show. It returns that answer as a bool, or as a number
  * when the binding asks for a double.
  */
 using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.App.Models;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    class CheckpointHasDependencyResponseSelectedConverter : BindableObject, IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool hasExtraSpace = false;
            // The bound value is ignored and the checkpoint is read from the parameter's
            // BindingContext. A missing parameter, or one bound to any other type, leaves the
            // result false.
            if (parameter is BindableObject cellParam && cellParam.BindingContext is BindableCheckPointWithDependencies checkpoint)
            {
                // The result is true only when a dependency response is selected and Dependencies
                // is non-null with at least one entry.
                hasExtraSpace = checkpoint.IsDependencyResponseSelected() ? checkpoint.Dependencies?.Any() ?? false : false;
            }
            if (targetType == typeof(double))
            {
                // A double target gets -1 when there is extra space and 0 otherwise, both as boxed
                // ints.
                return hasExtraSpace ? -1 : 0;
            }
            return hasExtraSpace;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
