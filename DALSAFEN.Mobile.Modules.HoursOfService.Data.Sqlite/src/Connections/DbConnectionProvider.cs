/*
 * Owns the one SQLite connection for the hours-of-service data and the per-table locks that the
 * command handlers take around their writes. GetConnectionAsync creates the connection on its
 * first call, which opens or creates a database file in the documents folder, runs Setup on the
 * wrapper, and then creates every table plus an index on DutyDayRecord.OperatorId. Later calls
 * return the cached instance. LockTable and UnlockTable forward to a single TableLockManager held
 * by this provider, so every caller sharing a provider instance shares its locks.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Data;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections {
    internal class DbConnectionProvider : IDbConnectionProvider, ITableLockManager {
        private const string DatabaseFileName = "dalsafen.hoursofservice.db3";
        /// <summary>
        /// Create makes the file if it is absent. FullMutex opens SQLite in serialized mode, so the
        /// one cached connection can be used from several threads.
        /// </summary>
        private const SQLiteOpenFlags DatabaseCreateFlags =
            SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;

        /// <summary>
        /// Null until the first GetConnectionAsync; after that, the same instance is returned to
        /// every caller.
        /// </summary>
        private IDbConnection _dbConnection;

        private TableLockManager _tableLockManager = new TableLockManager();

        public async Task<IDbConnection> GetConnectionAsync() {
            // Creation is lazy, so schema setup runs on first use rather than in the constructor.
            if (_dbConnection == null) {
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

        private async Task<IDbConnection> CreateConnectionAsync() {
            // The file name is fixed, so every provider on the device opens the same database
            // file.
            var databasePath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DatabaseFileName);

            var dbConnection = new DbConnectionWrapper(databasePath, DatabaseCreateFlags);
            await dbConnection.Setup();
            // sqlite-net's CreateTableAsync creates a missing table and adds missing columns to an
            // existing one, so running this list on each new connection keeps the file's schema in
            // step with the record classes.
            await dbConnection.CreateTableAsync<MotorCarrierForOperatorRecord>();
            await dbConnection.CreateTableAsync<MotorCarrierVehicleRecord>();
            await dbConnection.CreateTableAsync<VehicleHistoryRecord>();
            await dbConnection.CreateTableAsync<HosRuleSetRecord>();
            await dbConnection.CreateTableAsync<DriverLogEntryRecord>();
            await dbConnection.CreateTableAsync<ClaimedShiftDutyExceptionRecord>();
            await dbConnection.CreateTableAsync<DriversLicenseRecord>();
            await dbConnection.CreateTableAsync<CachedDriversLicenseRecord>();
            await dbConnection.CreateTableAsync<DutyDayRecord>();
            await dbConnection.CreateTableAsync<DriverLogEditRequestRecord>();
            await dbConnection.CreateTableAsync<DriverLogEditEntryRecord>();
            await dbConnection.CreateTableAsync<UnassignedOperationTimeRecord>();
            await dbConnection.CreateTableAsync<UnassignedDriveTimeAffectedLogDates>();
            await dbConnection.CreateTableAsync<DriveTimeAssignmentRecord>();
            await dbConnection.CreateTableAsync<DriveTimeAssignmentLogEntryRecord>();
            await dbConnection.CreateTableAsync<DriveTimeAssignmentAffectedLogDates>();
            await dbConnection.CreateTableAsync<AssignmentEntryRecord>();
            await dbConnection.CreateTableAsync<AirMileExemptionExceededRecord>();
            await dbConnection.CreateTableAsync<KnownOperatorTableRecord>();
            await dbConnection.CreateTableAsync<OperatorEditRecord>();
            await dbConnection.CreateTableAsync<CompletedInspectionRecord>();

            // A non-unique index on OperatorId serves the certify handler's query that filters
            // duty days by operator; false allows many duty days per operator.
            await dbConnection.CreateIndexAsync<DutyDayRecord>(record => record.OperatorId, false);

            return dbConnection;
        }
    }
}
