using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes an operator edit once uploaded.
    /// </summary>
    public class PurgeOperatorEditCommand : ICommand
    {
        public IOperatorEdit OperatorEdit { get; set; }

        public PurgeOperatorEditCommand(IOperatorEdit operatorEdit)
        {
            OperatorEdit = operatorEdit;
        }
    }
}
