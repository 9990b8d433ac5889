/*
 * Owns the single SQLite connection for the inspect module's local database and hands out table
 * locks. The first GetConnectionAsync call opens the database file in the documents folder, runs
 * Setup and creates every table model, then caches the connection so later calls return the same
 * instance. LockTable and UnlockTable forward to one TableLockManager instance owned by this
 * provider.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using SQLite;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Data;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections
{
    internal class DbConnectionProvider : IDbConnectionProvider
    {
        private const string DatabaseFileName = "dalsafen.inspect.db3";
        /// <summary>
        /// ReadWrite plus Create opens the file or makes it if absent, and FullMutex puts SQLite in
        /// serialized mode so the one connection can be used from several threads.
        /// </summary>
        private const SQLiteOpenFlags DatabaseCreateFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;

        private SQLiteAsyncConnection _dbConnection = null;

        private TableLockManager _tableLockManager = new TableLockManager();

        public async Task<SQLiteAsyncConnection> GetConnectionAsync()
        {
            // Only the first call builds the connection; later calls reuse it and skip table
            // creation.
            if (_dbConnection == null)
            {
                _dbConnection = await CreateConnectionAsync();
            }

            return _dbConnection;
        }

        public Task LockTable<T>()
        {
            return _tableLockManager.LockTable<T>();
        }

        public void UnlockTable<T>()
        {
            _tableLockManager.UnlockTable<T>();
        }

        private async Task<SQLiteAsyncConnection> CreateConnectionAsync()
        {
            var dbPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                DatabaseFileName
            );

            // The third argument is sqlite-net's storeDateTimeAsTicks, so DateTime columns are
            // stored as ticks, matching the tick values the expire handler compares against
            // UploadedOn.
            var dbConnection = new SQLiteAsyncConnection(dbPath, DatabaseCreateFlags, true);

            await dbConnection.Setup();

            // CreateTableAsync creates a missing table and adds missing columns to an existing
            // one, so repeating it on each new connection keeps existing rows.
            await dbConnection.CreateTableAsync<OperatorAsset>();
            await dbConnection.CreateTableAsync<AssetFormTemplate>();
            await dbConnection.CreateTableAsync<CompletedCheckpoint>();
            await dbConnection.CreateTableAsync<CompletedComponent>();
            await dbConnection.CreateTableAsync<CompletedInspection>();
            await dbConnection.CreateTableAsync<FormCheckpoint>();
            await dbConnection.CreateTableAsync<FormComponent>();
            await dbConnection.CreateTableAsync<FormTemplate>();
            await dbConnection.CreateTableAsync<MobileGroup>();
            await dbConnection.CreateTableAsync<User>();
            await dbConnection.CreateTableAsync<CompletedInspectionIssue>();
            await dbConnection.CreateTableAsync<IssueActivity>();

            return dbConnection;
        }
    }
}
