/*
 * A motor carrier's numeric id, name and USDOT number, all read-only.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IMotorCarrier
    {
        int Id { get; }
        string Name { get; }
        string USDOTNo { get; }
    }
}
