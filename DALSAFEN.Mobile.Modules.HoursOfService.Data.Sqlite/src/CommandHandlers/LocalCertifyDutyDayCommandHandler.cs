/*
 * Applies a certification time to one stored duty day for an operator. It loads every
 * DutyDayRecord for the command's operator and picks one, either by duty-day id or, when that id
 * is 0, by the calendar date of DayStart. It writes CertifiedOn back only when the value differs,
 * and it clears IsSynced. The DutyDayRecord table lock is taken only on that update path, and
 * errors are logged rather than rethrown.
 */
using AutoMapper;
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalCertifyDutyDayCommandHandler : ILocalCommandHandler<CertifyDutyDayCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalCertifyDutyDayCommandHandler(IDbConnectionProvider dbConnectionProvider) {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(CertifyDutyDayCommand command) {
            // Set before the lock is taken, so finally releases the lock only when this is true.
            // Lookups that find no record, or find no change, never lock.
            bool didUpdate = false;

            try {
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                var matchingDutyDayRecords =
                    await dbConnection.Table<DutyDayRecord>().Where(record => record.OperatorId == command.OperatorId).ToListAsync();

                DutyDayRecord firstMatch = null;

                // An id of 0 means the record is matched by date alone, comparing only the Date
                // parts. For example, a command dated 14:30 on a day matches a record whose
                // DayStart is midnight of that day. If several records fall on that date, the
                // first in list order wins.
                if (command.DutyDayId == 0) {
                    firstMatch = matchingDutyDayRecords?.FirstOrDefault(record => record.DayStart.Date == command.Date.Date);
                } else {
                    firstMatch = matchingDutyDayRecords?.FirstOrDefault(record => record.Id == command.DutyDayId);
                }

                if (firstMatch != null) {
                    // An unchanged CertifiedOn leaves the row alone, so repeating the same command
                    // causes no write and keeps IsSynced as it is.
                    if (firstMatch.CertifiedOn != command.CertifiedOn) {
                        didUpdate = true;

                        await _dbConnectionProvider.LockTable<DutyDayRecord>();

                        if (firstMatch.CertifiedOn != command.CertifiedOn) {
                            Log.Verbose(
                                $"LocalCertifyDutyDayCommandHandler | Operator changing certification of {command?.Date} [{command?.DutyDayId}] to {command?.CertifiedOn}");
                        }

                        firstMatch.CertifiedOn = command.CertifiedOn;
                        // Clearing IsSynced marks the row as holding a local change that is not
                        // yet synced.
                        firstMatch.IsSynced = false;

                        await dbConnection.UpdateAsync(firstMatch);
                    }
                } else {
                    Log.Warning($"Did not find duty day record for {command?.Date}");
                }
            } catch (Exception e) {
                // Failures are logged and swallowed, so the caller's task completes normally
                // either way.
                Log.Error(e,
                    $"Error certifying duty day {command.Date}");
            } finally {
                if (didUpdate) {
                    _dbConnectionProvider.UnlockTable<DutyDayRecord>();
                }
            }
        }
    }
}
