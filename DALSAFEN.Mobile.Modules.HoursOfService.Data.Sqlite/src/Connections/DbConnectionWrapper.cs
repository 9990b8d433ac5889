/*
 * Adapts sqlite-net's SQLiteAsyncConnection to the IDbConnection interface the handlers use. The
 * insert and update methods go through WriteWithRetry, which tries a write up to three times with
 * a 5 ms pause between attempts and rethrows the last failure. FindAsync and DeleteAsync pass
 * straight to the base class without retry. Table wraps the base query in AsyncTableQueryWrapper
 * so callers receive an IAsyncTableQuery, and DateTime values are stored as ticks unless the
 * constructor is given false.
 */
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections
{
    internal class DbConnectionWrapper : SQLiteAsyncConnection, IDbConnection
    {
        public DbConnectionWrapper(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = true)
            : base(databasePath, openFlags, storeDateTimeAsTicks)
        {
        }

        /// <summary>
        /// These methods hide the base methods of the same signature, so the retry applies only
        /// when the call goes through this type or IDbConnection, not through a
        /// SQLiteAsyncConnection reference.
        /// </summary>
        public async Task<int> UpdateAsync(object obj) {
            return await WriteWithRetry(() => base.UpdateAsync(obj));
        }

        public async Task<int> UpdateAllAsync(IEnumerable objects, bool runInTransaction = true) {
            return await WriteWithRetry(() => base.UpdateAllAsync(objects, runInTransaction));
        }

        public async Task<int> InsertOrReplaceAsync(object obj) {
            return await WriteWithRetry(() => base.InsertOrReplaceAsync(obj));
        }

        public async Task<int> InsertAsync(object obj) {
            return await WriteWithRetry(() => base.InsertAsync(obj));
        }

        public async Task<int> InsertAllAsync(IEnumerable objects, bool runInTransaction = true) {
            return await WriteWithRetry(() => base.InsertAllAsync(objects, runInTransaction));
        }

        public IAsyncTableQuery<T> Table<T>() where T : new() {
            return new AsyncTableQueryWrapper<T>(base.Table<T>());
        }

        /// <summary>
        /// retryCount counts total attempts, not retries. With 3, failures on attempts 1 and 2 each
        /// log a warning and wait, and a failure on attempt 3 rethrows from the catch, keeping the
        /// original stack. On success, the command's row count is returned.
        /// </summary>
        private async Task<int> WriteWithRetry(Func<Task<int>> command, int retryCount = 3, int msDelayBetweenAttempts = 5)
        {
            // Stays 0 only when retryCount starts at 0 or below and no attempt runs.
            int result = 0;
            bool successful = false;

            while (!successful && retryCount > 0)
            {
                try
                {
                    result = await command();
                    successful = true;
                }
                catch (Exception e)
                {
                    if (--retryCount > 0)
                    {

                        Log.Warning(e);
                        await Task.Delay(msDelayBetweenAttempts);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// An explicit implementation, reachable only through an IDbConnection reference; it calls
        /// the base lookup without retry.
        /// </summary>
        Task<T> IDbConnection.FindAsync<T>(object pk)
        {
            return base.FindAsync<T>(pk);
        }

        /// <summary>
        /// Deletes are not retried; a failure propagates on the first attempt.
        /// </summary>
        Task<int> IDbConnection.DeleteAsync(object objectToDelete)
        {
            return base.DeleteAsync(objectToDelete);
        }
    }

}
