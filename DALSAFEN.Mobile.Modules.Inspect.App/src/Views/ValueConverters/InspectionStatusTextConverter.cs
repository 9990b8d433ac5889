 /*
  * Gives an inspection the text Failed when any checkpoint in any component has IsFailed true and
  * Passed otherwise. Other values get an empty string.
  */
 using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    class InspectionStatusTextConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspection insp)
            {
                // Uses the same failure test as the inspection color converter, so the text and
                // the color agree. A null IsFailed counts as passing.
                return insp.Components.Any(comp => comp.Checkpoints.Any(chkpt => chkpt.IsFailed == true)) ? "Failed" : "Passed";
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
