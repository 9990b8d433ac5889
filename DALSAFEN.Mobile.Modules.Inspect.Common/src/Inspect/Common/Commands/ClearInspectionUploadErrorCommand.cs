/*
 * Command naming one local inspection whose upload error is to be cleared.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public class ClearInspectionUploadErrorCommand: ICommand
    {
        public int LocalInspectionId { get; set; }
    }
}
