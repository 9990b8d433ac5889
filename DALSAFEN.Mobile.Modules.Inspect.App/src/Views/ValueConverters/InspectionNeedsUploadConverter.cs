 /*
  * Reports whether an inspection still needs uploading. That is true when the inspection or any
  * component has a server id of zero, or when an image checkpoint's image is not uploaded.
  */
 using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    class InspectionNeedsUploadConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspection insp)
            {
                // The checks run in order and the first match returns true, so the later ones run
                // only when the inspection's own id is non-zero.
                if(insp.ServerInspectionId.Equals(0))
                {
                    return true;
                }
                if (insp.Components.Any(comp => comp.ServerComponentId.Equals(0)))
                {
                    return true;
                }
                // Flattens every component's checkpoints into one sequence. Non-image checkpoints
                // are ignored whatever their upload flag.
                if (insp.Components.SelectMany(comp => comp.Checkpoints).Any(chkpt => chkpt.Type.IsImageType && !chkpt.IsImageUploaded))
                {
                    return true;
                }
            }
            // Values that are not inspections, null included, report false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        
        #endregion
    }
}
