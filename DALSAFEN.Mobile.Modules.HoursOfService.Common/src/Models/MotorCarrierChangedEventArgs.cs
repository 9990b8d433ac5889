using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// The motor carrier before and after a change; NewMotorCarrier is null when the driver left
    /// the carrier.
    /// </summary>
    public class MotorCarrierChangedEventArgs : EventArgs
    {
        public IMotorCarrier PreviousMotorCarrier { get; set; }
        public IMotorCarrier NewMotorCarrier { get; set; }
    }
}
