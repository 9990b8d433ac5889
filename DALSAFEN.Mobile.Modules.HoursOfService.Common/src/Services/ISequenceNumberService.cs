/*
 * Declares one asynchronous method that yields a ushort, so every value falls between 0 and 65535.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface ISequenceNumberService
	{
		Task<ushort> GetNextSequenceNumberAsync();
	}
}
