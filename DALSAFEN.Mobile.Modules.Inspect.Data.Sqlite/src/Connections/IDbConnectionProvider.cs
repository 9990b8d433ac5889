/*
 * Supplies the async SQLite connection and a lock and unlock keyed by table model type.
 */
using SQLite;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections
{
    internal interface IDbConnectionProvider
    {
        Task<SQLiteAsyncConnection> GetConnectionAsync();
        Task LockTable<T>();
        void UnlockTable<T>();
    }
}
