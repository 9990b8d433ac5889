/*
 * Battery state exposed as a charge percentage stored in a double.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
	public interface IBatteryInfo
	{
		double ChargePercent { get; }
	}
}
