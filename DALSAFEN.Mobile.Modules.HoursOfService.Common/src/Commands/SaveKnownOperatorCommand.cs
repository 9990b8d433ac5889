using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Remembers an operator's name on the device.
    /// </summary>
    public class SaveKnownOperatorCommand : ICommand
    {
        public int OperatorId { get; set; }
        public string OperatorName { get; set; }
    }
}
