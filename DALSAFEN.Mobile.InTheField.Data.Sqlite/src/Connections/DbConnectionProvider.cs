/*
 * Supplies the SQLite async connection for a database file in the documents folder, plus a
 * per-entity-type lock for serialising work on a table. The first GetConnectionAsync call on an
 * instance opens the connection, runs Setup, creates the REST API call and privacy policy tables,
 * and caches the connection in that instance. The semaphores live in a static dictionary keyed by
 * entity type, so every provider instance shares them. Callers await LockTable<T> and then call
 * UnlockTable<T> in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using DALSAFEN.Mobile.InTheField.Data.Sqlite.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Data;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite.Connections
{
    internal class DbConnectionProvider : IDbConnectionProvider
    {
        const string DatabaseFileName = "dalsafen.inthefield.db3";
        /// <summary>
        /// Create makes the file if it is absent, and FullMutex opens it in SQLite's serialized
        /// threading mode, so one connection can be used from several threads.
        /// </summary>
        const
        SQLite.SQLiteOpenFlags DatabaseCreateFlags
            = SQLite.SQLiteOpenFlags.Create
            | SQLite.SQLiteOpenFlags.ReadWrite
            | SQLite.SQLiteOpenFlags.FullMutex;

        /// <summary>
        /// Holds one SemaphoreSlim(1, 1) per type, created on first use and never removed; access
        /// goes through ThreadLock because Dictionary is not thread-safe.
        /// </summary>
        private static readonly Dictionary<Type, SemaphoreSlim> tableLocks = new Dictionary<Type, SemaphoreSlim>();

        private SQLite.SQLiteAsyncConnection _dbConnection;

        static private object _threadLock = new object();
        private object ThreadLock
        {
            get
            {
                if (_threadLock == null)
                {
                    _threadLock = new object();
                }
                return _threadLock;
            }
        }

        /// <summary>
        /// Returns the semaphore's wait task rather than awaiting it, so the caller's await is what
        /// blocks until the table is free.
        /// </summary>
        public Task LockTable<T>()
        {
            var table = typeof(T);
            SemaphoreSlim semaphore;
            try
            {
                lock(ThreadLock)
                {
                    if (!tableLocks.ContainsKey(table))
                    {
                        tableLocks[table] = new SemaphoreSlim(1, 1);
                    }
                    semaphore = tableLocks[table];
                }
                return semaphore.WaitAsync();
            }
            catch(Exception ex)
            {
                Log.Error(ex);
            }
            // Reached only if fetching the semaphore threw: the error is logged and a short delay
            // is returned, so the caller goes on without holding the lock.
            return Task.Delay(10);
        }

        public void UnlockTable<T>()
        {
            var table = typeof(T);
            SemaphoreSlim semaphore;
            try
            {
                lock (ThreadLock)
                {
                    // If no lock was taken before, Release on this full semaphore throws
                    // SemaphoreFullException, which the catch below logs.
                    if (!tableLocks.ContainsKey(table))
                    {
                        tableLocks[table] = new SemaphoreSlim(1, 1);
                    }
                    semaphore = tableLocks[table];
                }
                semaphore.Release();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public async Task<SQLite.SQLiteAsyncConnection> GetConnectionAsync()
        {
            // Only the first call on this instance runs table creation; later calls reuse the
            // cached connection.
            if (_dbConnection == null)
            {
                _dbConnection = await CreateConnectionAsync();
            }
            return _dbConnection;
        }

        public SQLite.SQLiteAsyncConnection GetConnection()
        {
            if (_dbConnection != null)
            {
                return _dbConnection;
            }
            // When nothing is cached, this returns a new connection with no Setup or table
            // creation; dates are stored as ticks.
            return new SQLite.SQLiteAsyncConnection(
                System.IO.Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.MyDocuments),
                    DatabaseFileName),
                DatabaseCreateFlags,
                storeDateTimeAsTicks: true);
        }

        private async Task<SQLite.SQLiteAsyncConnection> CreateConnectionAsync()
        {
            var dbConnection = GetConnection();

            await dbConnection.Setup();

            // CreateTableAsync creates each table only if it is missing, so reopening an existing
            // file keeps its rows.
            await dbConnection.CreateTableAsync<DomainRestApiCall>();
            await dbConnection.CreateTableAsync<DomainPrivacyPolicyAcceptance>();

            return dbConnection;
        }
    }
}
