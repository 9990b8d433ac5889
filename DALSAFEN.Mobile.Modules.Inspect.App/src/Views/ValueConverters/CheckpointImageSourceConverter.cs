 /*
  * Builds an image source for an image-type checkpoint, preferring its local file over its server
  * URL. It returns null when the value is not such a checkpoint or when both locations are blank.
  */
 using System;
using System.Globalization;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters
{
    class CheckpointImageSourceConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IInspectionCheckpoint chkpt  && chkpt.Type.IsImageType)
            {
                if (!String.IsNullOrWhiteSpace(chkpt.LocalImageFile))
                {
                    return ImageSource.FromFile(chkpt.LocalImageFile);
                }
                // This is reached only when the local path is empty or whitespace. The Uri
                // constructor throws UriFormatException if the stored string is not an absolute
                // URI.
                if (!String.IsNullOrWhiteSpace(chkpt.ServerImageUrl))
                {
                    return ImageSource.FromUri(new Uri(chkpt.ServerImageUrl));
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
