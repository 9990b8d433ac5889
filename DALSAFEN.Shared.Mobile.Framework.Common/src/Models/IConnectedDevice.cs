/*
 * A named connected device whose signal strength reading may come back as null.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
	public interface IConnectedDevice
	{
		string Name { get; }

		Task<int?> GetRssi();
	}
}
