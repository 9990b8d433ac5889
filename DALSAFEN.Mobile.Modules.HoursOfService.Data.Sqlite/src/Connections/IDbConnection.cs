using System.Collections;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections
{
    /// <summary>
    /// The module's database connection: writes are retried, tables are read through
    /// IAsyncTableQuery.
    /// </summary>
    internal interface IDbConnection
    {
        IAsyncTableQuery<T> Table<T>() where T : new();
        Task<T> FindAsync<T>(object pk) where T : new();
        Task<int> InsertAsync(object obj);
        Task<int> InsertAllAsync(IEnumerable objects, bool runInTransaction = true);
        Task<int> InsertOrReplaceAsync(object obj);
        Task<int> UpdateAsync(object obj);
        Task<int> UpdateAllAsync(IEnumerable objects, bool runInTransaction = true);
        Task<int> DeleteAsync(object objectToDelete);
    }
}
