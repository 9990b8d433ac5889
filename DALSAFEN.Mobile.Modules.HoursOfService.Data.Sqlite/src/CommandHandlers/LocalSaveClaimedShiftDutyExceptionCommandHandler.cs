/*
 * Saves a claimed shift duty exception at most once per Timestamp, OperatorId and ExceptionTypeId.
 * The command is mapped to a record with a new ExceptionId and the table is locked. The record is
 * inserted only when no row already matches those three values. The lock is released in finally
 * and errors are logged.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveClaimedShiftDutyExceptionCommandHandler
        : ILocalCommandHandler<SaveClaimedShiftDutyExceptionCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveClaimedShiftDutyExceptionCommandHandler(
            IDbConnectionProvider dbConnectionProvider,
            IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveClaimedShiftDutyExceptionCommand command)
        {
            try
            {
                var record = _mapper.Map<ClaimedShiftDutyExceptionRecord>(command);
                // A fresh Guid is given on every call, so a duplicate cannot be recognised by
                // ExceptionId and is found by the three-field lookup below; the Guid of a skipped
                // duplicate is discarded.
                record.ExceptionId = Guid.NewGuid();

                var db = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<ClaimedShiftDutyExceptionRecord>();

                var existing = await db.Table<ClaimedShiftDutyExceptionRecord>()
                    .FirstOrDefaultAsync(ex => ex.Timestamp == command.Timestamp &&
                                               ex.OperatorId == command.OperatorId &&
                                               ex.ExceptionTypeId == command.ExceptionTypeId);
                // The lookup and the insert both run while this handler holds the lock, so a
                // repeat of the same command finds the first row and inserts nothing.
                if (existing == null)
                {
                    await db.InsertAsync(record);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error while saving duty exception from {command?.Timestamp}");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<ClaimedShiftDutyExceptionRecord>();
            }
        }
    }
}
