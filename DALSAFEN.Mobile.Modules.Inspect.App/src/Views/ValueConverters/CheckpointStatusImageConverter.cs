 /*
  * Maps a checkpoint to the name of a status icon. Status text is checked first, then the nullable
  * IsFailed flag, and anything else gets the neutral icon.
  */
 using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    class CheckpointStatusImageConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspectionCheckpoint chkpt)
            {
                if (!String.IsNullOrWhiteSpace(chkpt.StatusText))
                {
                    // The comparison is exact and case-sensitive. Only Passed and Resolved give
                    // the check icon, so any other non-blank text, such as Failed or passed, gives
                    // the cross.
                    if (chkpt.StatusText == "Passed" || chkpt.StatusText == "Resolved")
                    {
                        return "icon_check_done";
                    }
                    return "icon_close_x";
                }
                // When the status text is blank and IsFailed is null, neither branch returns and
                // control falls through to the neutral icon.
                if (chkpt.IsFailed.HasValue)
                {
                    if (chkpt.IsFailed.Value)
                    {
                        return "icon_close_x";
                    }
                    else if (!chkpt.IsFailed.Value)
                    {
                        return "icon_check_done";
                    }
                }
            }
            // Returned for values that are not checkpoints, null included, and for checkpoints
            // with no status text and no recorded result.
            return "icon_remove";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
