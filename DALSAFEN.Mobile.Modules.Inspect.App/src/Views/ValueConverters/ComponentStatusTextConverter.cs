 /*
  * Labels a component FAIL when at least one checkpoint has IsFailed set to true and PASS
  * otherwise. Values that are not components get an empty string.
  */
 using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    class ComponentStatusTextConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspectionComponent comp)
            {
                // Unanswered checkpoints, where IsFailed is null, do not count as failures, so an
                // empty component reads PASS.
                return comp.Checkpoints.Any(chkpt => chkpt.IsFailed == true) ? "FAIL" : "PASS";
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
