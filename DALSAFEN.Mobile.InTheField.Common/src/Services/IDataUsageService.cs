/*
 * Asynchronous service contract that records REST API calls, summarizes the data usage as a
 * string, and purges the stored history.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;

namespace DALSAFEN.Mobile.InTheField.Common.Services
{
    public interface IDataUsageService
    {
        Task SaveRestApiCall(IRestApiCall apiCall);
        Task<string> SummarizeDataUsage();
        Task PurgeAllHistory();
    }
}
