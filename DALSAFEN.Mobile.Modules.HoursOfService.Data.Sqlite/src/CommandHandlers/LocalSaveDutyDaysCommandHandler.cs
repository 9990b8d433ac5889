/*
 * Merges duty days from a save command into the local SQLite duty-day table for one operator, with
 * the table locked for the whole run. Incoming days are mapped to table records and matched to
 * stored rows by the calendar date of DayStart. Matched rows take the incoming shipping number and
 * certification time and are updated together. Unmatched days are inserted. A server update cannot
 * overwrite the shipping number of a stored row that is not yet synced. Any exception is logged
 * and not rethrown, and the lock is released in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveDutyDaysCommandHandler : ILocalCommandHandler<SaveDutyDaysCommand>
    {
        #region - Private members -

        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        #endregion

        #region - Construction -

        public LocalSaveDutyDaysCommandHandler(IDbConnectionProvider dbConnectionProvider, 
            IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        #endregion
        
        public async Task HandleAsync(SaveDutyDaysCommand command)
        {
            try
            {
                // The lock is taken before any read so that the read, compare and write steps
                // below see no other writer. The finally block releases it even when the command
                // is null or empty.
                await _dbConnectionProvider.LockTable<DutyDayRecord>();

                // A null command, a null DutyDays list or an empty one writes nothing.
                if (command?.DutyDays?.Any() == true)
                {
                    // Select is deferred, so every enumeration of newDutyDays maps the command's
                    // days again. A change made to correspondingDuty therefore lasts only within
                    // one loop pass.
                    var newDutyDays = command.DutyDays.Select(dutyDay => _mapper.Map<DutyDayRecord>(dutyDay));
                    var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                    var newDates = newDutyDays.Select(record => record.DayStart.Date);
                    
                    // Only rows of the command's operator are considered. Matching is by date
                    // alone, so if the stored rows are day 1 and day 2 and the command holds day 2
                    // and day 3, day 2 is updated, day 3 is inserted and day 1 is left alone.
                    var existingDays = await dbConnection.Table<DutyDayRecord>()
                        .Where(record => record.OperatorId == command.OperatorId)
                        ?.ToListAsync();
                    var matchingDays = existingDays?.Where(record => newDates.Contains(record.DayStart.Date));
                    var existingDates = matchingDays?.Select(record => record.DayStart.Date);
                    foreach (var existingRecord in matchingDays ?? Enumerable.Empty<DutyDayRecord>())
                    {
                        var correspondingDuty = newDutyDays.FirstOrDefault(record => record.DayStart.Date == existingRecord.DayStart.Date);
                        if (!existingRecord.IsSynced && command.ContainsServerUpdate)
                        {
                            if (existingRecord.ShippingNumber != correspondingDuty?.ShippingNumber)
                            {
                                Log.Info($"LocalSaveDutyDaysCommandHandler - Blocking shipping docs update for {correspondingDuty.DayStart} from [{existingRecord.ShippingNumber}] to [{correspondingDuty.ShippingNumber}] as local seems newer");
                                correspondingDuty.ShippingNumber = existingRecord.ShippingNumber;
                            }
                        }

                        // A synced row whose shipping number now differs is flagged unsynced, so
                        // the change counts as pending.
                        if (existingRecord.IsSynced)
                        {
                            if (existingRecord.ShippingNumber != correspondingDuty?.ShippingNumber)
                            {
                                existingRecord.IsSynced = false;
                            }
                        }

                        // A stored row without an Id takes the incoming nonzero Id, and the
                        // shipping and certification copy below is skipped for it.
                        if (existingRecord.Id == 0 && correspondingDuty != null)
                        {
                            if (correspondingDuty?.Id != 0)
                            {
                                existingRecord.Id = correspondingDuty?.Id ?? 0;
                                continue;
                            }
                        }
                        
                        var oldCertification = existingRecord?.CertifiedOn;
                        var newCertification = correspondingDuty?.CertifiedOn;
                        // True when one side has a certification time and the other has none, or
                        // when both have times that differ. For example, a stored null and an
                        // incoming time give true. The result only drives the log message.
                        var isCertificationUpdated =
                            !(oldCertification.HasValue == newCertification.HasValue && (!oldCertification.HasValue || oldCertification.GetValueOrDefault() == newCertification.GetValueOrDefault()));
                        if (isCertificationUpdated)
                        {
                            if (existingRecord != null && correspondingDuty != null)
                            {
                                Log.Verbose(
                                    "LocalSaveDutyDaysCommandHandler | " +
                                    (command.ContainsServerUpdate ? "Server" : "Operator") +
                                    " changing certification of " +
                                    $"{correspondingDuty?.DayStart} [{correspondingDuty?.Id}] to {correspondingDuty?.CertifiedOn}");
                            }
                        }
                        
                        existingRecord.ShippingNumber = correspondingDuty?.ShippingNumber;
                        existingRecord.CertifiedOn = correspondingDuty?.CertifiedOn;
                    }

                    if (matchingDays?.Any() == true)
                    {
                        await dbConnection.UpdateAllAsync(matchingDays);
                    }

                    // Inserts every incoming day whose date matched no stored row. If
                    // existingDates is null, Contains yields null, which is not true, so every day
                    // is inserted.
                    var daysToAdd = newDutyDays?.Where(record => existingDates?.Contains(record.DayStart.Date) != true);
                    foreach (var newDay in daysToAdd ?? Enumerable.Empty<DutyDayRecord>())
                    {
                        newDay.OperatorId = command.OperatorId;
                        // Days that came from the server are stored as already synced. Days from
                        // the operator keep the mapped flag.
                        if(command.ContainsServerUpdate) newDay.IsSynced = true;
                        await dbConnection.InsertAsync(newDay);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "While saving local duty days");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DutyDayRecord>();
            }
        }
    }
}
