/*
 * Hands out one lazily created SQLite connection shared by the handlers. It also keeps a
 * per-table-type async lock that handlers take around reads and writes that must not interleave.
 * The first GetConnectionAsync call opens the database file, creates the five tables and seeds one
 * HealthCheck row and one EnrollmentCode row; later calls return the cached connection. The lock
 * dictionary is static, so every provider instance shares the same semaphores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Data;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections
{
    internal class DbConnectionProvider : IDbConnectionProvider
    {
        /// <summary>
        /// Holds one SemaphoreSlim of count 1 per table model type, created on first use. Access to
        /// the dictionary itself is serialized by ThreadLock.
        /// </summary>
        private static readonly Dictionary<Type, SemaphoreSlim> tableLocks =
            new Dictionary<Type, SemaphoreSlim>();

        private const string DatabaseFileName = "dalsafen.locate.db3";
        private const SQLiteOpenFlags DatabaseCreateFlags = SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ReadWrite;

        private SQLiteAsyncConnection _dbConnection;
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
        private static object _threadLock = new object();

        private object ThreadLock
        {
            get
            {
                if (_threadLock == null)
                    _threadLock = new object();
                return _threadLock;
            }
        }

        /// <summary>
        /// Callers must await the returned task before touching the table and must call UnlockTable
        /// in a finally block. If getting the semaphore throws, the error is logged and a 10 ms
        /// delay is returned instead, so the caller proceeds without holding the lock.
        /// </summary>
        public Task LockTable<T>()
        {
            Type t = typeof(T);
            SemaphoreSlim semaphore;
            try
            {
                lock (ThreadLock)
                {
                    if (!tableLocks.ContainsKey(t))
                    {
                        tableLocks[t] = new SemaphoreSlim(1,1);
                    }
                    semaphore = tableLocks[t];
                }

                return semaphore.WaitAsync();

            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return Task.Delay(TimeSpan.FromMilliseconds(10));
        }

        public void UnlockTable<T>()
        {
            Type t = typeof(T);
            SemaphoreSlim semaphore;
            try
            {
                lock (ThreadLock)
                {
                    if (!tableLocks.ContainsKey(t))
                    {
                        tableLocks[t] = new SemaphoreSlim(1, 1);
                    }
                    semaphore = tableLocks[t];
                }

                // Calling Release with no matching wait, such as on a freshly created semaphore,
                // throws SemaphoreFullException, which the catch logs.
                semaphore.Release();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public async Task<SQLiteAsyncConnection> GetConnectionAsync()
        {
            // Only one caller at a time may run CreateConnectionAsync.
            if(_dbConnection == null)
            {
                // The second check inside the lock matters: a caller that waited here while
                // another caller created the connection reuses it instead of creating and seeding
                // the tables again.
                await _connectionLock.WaitAsync();
                try
                {
                    if (_dbConnection == null)
                    {
                        _dbConnection = await CreateConnectionAsync();
                    }
                }
                finally
                {
                    _connectionLock.Release();
                }
            }
            return _dbConnection;
        }

        /// <summary>
        /// Returns a new, unconfigured connection whenever none is cached; only
        /// CreateConnectionAsync stores one. The true argument makes sqlite-net store DateTime
        /// values as ticks.
        /// </summary>
        public SQLiteAsyncConnection GetConnection()
        {
            if (_dbConnection != null)
            {
                return _dbConnection;
            }

            var databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DatabaseFileName);
            return new SQLiteAsyncConnection(databasePath, DatabaseCreateFlags, true);
        }

        private async Task<SQLiteAsyncConnection> CreateConnectionAsync()
        {
            var dbConnection = GetConnection();
            await dbConnection.Setup();
            await dbConnection.CreateTableAsync<DeviceStatus>();
            await dbConnection.CreateTableAsync<EnrollmentCode>();
            await dbConnection.CreateTableAsync<HealthCheck>();
            await dbConnection.CreateTableAsync<LocationServiceStatus>();
            await dbConnection.CreateTableAsync<MqttMessageStat>();

            // Seeding runs only when a table is empty, so reopening an existing database keeps its
            // rows.
            if (await dbConnection.Table<HealthCheck>().CountAsync() == 0)
            {
                await dbConnection.InsertAsync(new HealthCheck
                {
                    LastUploadedTimestamp = DateTimeOffset.MinValue
                });
            }
            if (await dbConnection.Table<EnrollmentCode>().CountAsync() == 0)
            {
                await dbConnection.InsertAsync(new EnrollmentCode());
            }

            return dbConnection;
        }
    }
}
