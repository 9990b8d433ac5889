 /*
  * Colors a component by its checkpoints, using the app-level Warning resource if any checkpoint
  * failed and Success otherwise. Anything that is not a component gets silver.
  */
 using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    class ComponentStatusColorConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspectionComponent comp)
            {
                // IsFailed == true treats null as not failed, so a component with no checkpoints,
                // or only unanswered ones, gets Success.
                return comp.Checkpoints.Any(chkpt => chkpt.IsFailed == true) ? (Color)Application.Current.Resources["Warning"] : (Color)Application.Current.Resources["Success"];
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
