using System;
using System.Threading.Tasks;
using SQLite;

namespace DALSAFEN.Shared.Mobile.Framework.Data
{
    public static class SQLiteAsyncConnectionExtensions
    {
        /// <summary>
        /// Connection settings applied before the tables are created: the rollback journal (not
        /// write-ahead logging, whose recent data stays in the -wal file beside the .db3 file that
        /// Send Databases zips), and a busy timeout instead of an immediate "database is locked" error.
        /// </summary>
        public static async Task Setup(this SQLiteAsyncConnection connection)
        {
            await connection.ExecuteScalarAsync<string>("PRAGMA journal_mode=DELETE");
            await connection.SetBusyTimeoutAsync(TimeSpan.FromSeconds(5));
        }
    }
}
