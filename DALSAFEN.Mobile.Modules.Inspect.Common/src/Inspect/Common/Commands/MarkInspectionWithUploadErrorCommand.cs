/*
 * Command naming one local inspection and the upload error text to record on it.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public class MarkInspectionWithUploadErrorCommand : ICommand
    {
        public int LocalInspectionId { get; set; }
        public string UploadError { get; set; }
    }
}
