/*
 * Decides whether an inspection's stage should be shown. It is shown only when some checkpoint in
 * any component has failed and the stage text is one of three known states. Convert passes
 * IInspection values to ShouldShow and returns false for anything else, so the result is always a
 * bool.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    internal class ShowInspectionStageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspection inspection)
            {
                return ShouldShow(inspection);
            }

            return false;
        }

        public bool ShouldShow(IInspection inspection)
        {
            // A checkpoint whose IsFailed has no value counts as not failed.
            var hasFailedCheckpoint = inspection.Components.Any(comp =>
                comp.Checkpoints.Any(chkpt => chkpt.IsFailed.GetValueOrDefault()));

            var hasValidInspectionStage = IsValidInspectionStage(inspection.InspectionStage);

            return hasFailedCheckpoint && hasValidInspectionStage;
        }

        public bool IsValidInspectionStage(string inspectionStage)
        {
            if (inspectionStage == null)
            {
                return false;
            }

            // Matching ignores case, so "Verified" or "PENDING RESOLUTION" pass, but extra spaces
            // or any other wording make the stage invalid.
            return inspectionStage.Equals("pending resolution", StringComparison.InvariantCultureIgnoreCase)
                || inspectionStage.Equals("pending verification", StringComparison.InvariantCultureIgnoreCase)
                || inspectionStage.Equals("verified", StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
