using System;
using System.Threading.Tasks;
using SQLite;

namespace DALSAFEN.Shared.Mobile.Framework.Data
{
    public static class SQLiteAsyncConnectionExtensions
    {
        /// <summary>
        /// Connection settings applied before the tables are created: write-ahead logging, so
        /// readers do not wait for a writer, and a busy timeout instead of an immediate "database
        /// is locked" error.
        /// </summary>
        public static async Task Setup(this SQLiteAsyncConnection connection)
        {
            await connection.EnableWriteAheadLoggingAsync();
            await connection.SetBusyTimeoutAsync(TimeSpan.FromSeconds(5));
        }
    }
}
