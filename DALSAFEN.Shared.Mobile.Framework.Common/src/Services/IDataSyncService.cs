/*
 * Uploads and downloads data for the type T.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
	public interface IDataSyncService<T>
	{
		Task UploadAsync();
		Task DownloadAsync();
	}
}
