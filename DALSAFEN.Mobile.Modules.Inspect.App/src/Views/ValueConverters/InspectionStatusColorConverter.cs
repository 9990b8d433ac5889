 /*
  * Colors an inspection Warning when any checkpoint in any component has failed and Success
  * otherwise, reading both from the app's resources. Values that are not inspections get silver.
  */
 using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    class InspectionStatusColorConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspection insp)
            {
                // The nested Any stops at the first failed checkpoint. An inspection with no
                // components, or with only unanswered checkpoints, is Success.
                return insp.Components.Any(comp => comp.Checkpoints.Any(chkpt => chkpt.IsFailed == true)) ? (Color)Application.Current.Resources["Warning"] : (Color)Application.Current.Resources["Success"];
            }
            return Color.Silver;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
