/*
 * Supplies the SQLite async connection, awaited or direct, plus lock and unlock calls per table
 * type.
 */
using System.Threading.Tasks;
using SQLite;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections
{
  internal interface IDbConnectionProvider
  {
    Task<SQLiteAsyncConnection> GetConnectionAsync();
    SQLiteAsyncConnection GetConnection();

    Task LockTable<T>();
    void UnlockTable<T>();
  }
}
