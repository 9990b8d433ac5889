/*
 * A motor carrier asset that also exposes its VIN.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IMotorCarrierVehicle : IMotorCarrierAsset
    {
        string VIN { get; }
    }
}
