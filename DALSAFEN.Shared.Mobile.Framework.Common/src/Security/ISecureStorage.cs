/*
 * Key and value string store with async get and set and synchronous removal.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Security
{
	public interface ISecureStorage
	{
		Task<string> GetAsync(string key);
		void Remove(string key);
		void RemoveAll();
		Task SetAsync(string key, string value);
	}
}
