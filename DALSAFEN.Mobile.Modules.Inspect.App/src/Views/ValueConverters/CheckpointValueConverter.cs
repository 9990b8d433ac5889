 /*
  * Turns a checkpoint into the text shown as its answer. Checkbox results are spelled out and
  * every other value passes through unchanged.
  */
 using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    public class CheckpointValueConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspectionCheckpoint chkpt)
            {
                if (chkpt.Type == CheckpointType.Checkbox)
                {
                    // A null IsFailed counts as not failed, so an unanswered checkbox reads Pass.
                    return chkpt.IsFailed == true ? "Fail" : "Pass";
                } 
                return chkpt.Value;
            }
            // Values that are not checkpoints, null included, are returned as they are.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
