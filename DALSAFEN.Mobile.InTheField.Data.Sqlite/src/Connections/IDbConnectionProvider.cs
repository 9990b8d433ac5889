/*
 * Contract for getting the SQLite async connection and for taking and releasing a lock on one
 * entity type's table.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite.Connections
{
    internal interface IDbConnectionProvider
    {
        Task<SQLite.SQLiteAsyncConnection> GetConnectionAsync();
        SQLite.SQLiteAsyncConnection GetConnection();
        Task LockTable<T>();
        void UnlockTable<T>();
    }
}
