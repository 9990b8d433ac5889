/*
 * Three local command handlers write incoming commands into SQLite through a connection obtained
 * from the injected provider. Location service statuses are mapped to table rows: rows without an
 * uploaded timestamp are inserted and the rest are updated. An MQTT message is mapped and inserted
 * with its HTTP flag. A health command overwrites the fields of the first stored health-check row,
 * if one exists. The status and health handlers log exceptions and do not rethrow them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;
using SQLite;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.CommandHandlers
{
  internal class LocalSaveLocationServiceStatusCommandHandler : ILocalCommandHandler<ISaveLocationServiceStatusCommand>
  {
    private readonly IDbConnectionProvider _connectionProvider;
    private readonly IMapper _mapper;

    public LocalSaveLocationServiceStatusCommandHandler(IDbConnectionProvider connectionProvider, IMapper mapper)
    {
      _connectionProvider = connectionProvider;
      _mapper = mapper;
    }

    public async Task HandleAsync(ISaveLocationServiceStatusCommand command)
    {
      // Returns without touching the database when the command, its status list, or every entry is
      // missing, since the list is null or empty.
      if (!(command?.LocationServiceStatuses?.Any() ?? false)) return;

      // The projection is deferred, so it runs again for each Where below and each status is
      // mapped once per pass.
      var parsedRecords =
        command.LocationServiceStatuses.Select(
          status =>
          {
            // Location fields come from the mapper; an empty row is the fallback when the mapping
            // yields null.
            var fullPermissionRecord = _mapper.Map<LocationServiceStatus>(status?.Location) ?? new LocationServiceStatus();
            fullPermissionRecord.FullPermissionGiven = status.FullPermissionGiven;
            fullPermissionRecord.ServiceEnabled = status.ServiceEnabled;
            fullPermissionRecord.UploadedTimestamp = status.UploadedTimestamp;
            fullPermissionRecord.BatteryPercent = status.BatteryLevel;
            fullPermissionRecord.Timestamp = status.Timestamp;
            // Only domain statuses carry a stored Id; every other status gets 0.
            fullPermissionRecord.Id = (status as DomainLocationServiceStatus)?.Id ?? 0;

            return fullPermissionRecord;
          });

      try
      {
        var dbConnection = 
          await _connectionProvider.GetConnectionAsync();
        
        // Not yet uploaded means a new row to insert; an uploaded timestamp means an existing row,
        // updated by key. The true argument runs each batch in a transaction.
        await dbConnection.InsertAllAsync(parsedRecords.Where(p => !p.UploadedTimestamp.HasValue), true);
        await dbConnection.UpdateAllAsync(parsedRecords.Where(p => p.UploadedTimestamp.HasValue), true);
      }
      catch (Exception ex)
      {
        // Failures are logged and swallowed, so the caller continues as if the save succeeded.
        Log.Error(ex);
      }
    }
  }

  internal class LocalSaveMqttMessageCommandHandler : ILocalCommandHandler<SaveMqttMessageCommand>
  {
    private readonly IDbConnectionProvider _connectionProvider;
    private readonly IMapper _mapper;

    public LocalSaveMqttMessageCommandHandler(IDbConnectionProvider connectionProvider, IMapper mapper)
    {
      _connectionProvider = connectionProvider;
      _mapper = mapper;
    }

    public async Task HandleAsync(SaveMqttMessageCommand command)
    {
      if (command?.MqttMessage != null)
      {
        var record = _mapper.Map<MqttMessageStat>(command.MqttMessage);
        // IsHttp is set from the command rather than the mapped message.
        record.IsHttp = command.IsHttp;

        var dbConnection =
          await _connectionProvider.GetConnectionAsync();

        await dbConnection.InsertAsync(record);
      }
    }
  }

  internal class LocalUpdateHealthCheckCommandHandler : ILocalCommandHandler<IUpdateHealthCheckCommand>
  {
    private readonly IDbConnectionProvider _connectionProvider;

    public LocalUpdateHealthCheckCommandHandler(IDbConnectionProvider connectionProvider)
    {
      _connectionProvider = connectionProvider;
    }

    public async Task HandleAsync(IUpdateHealthCheckCommand command)
    {
      if (command?.Health != null)
      {
        try
        {
          var dbConnection =
            await _connectionProvider.GetConnectionAsync();

          // Only the first health-check row is read; when the table is empty nothing is written,
          // because no row is ever inserted here.
          var record = await dbConnection.Table<HealthCheck>().FirstOrDefaultAsync();

          if (record != null)
          {

            record.Accuracy = command.Health.Accuracy;
            record.Altitude = command.Health.Altitude;
            record.BatteryPercent = command.Health.BatteryPercent;
            record.Heading = command.Health.Heading;
            // The location timestamp is the time of the fix; the record timestamp is the health timestamp.
            record.LastLocationTimestamp = command.Health.LastLocationTimestamp;
            record.LastUploadedTimestamp = command.Health.LastUploadedTimestamp;
            record.Latitude = command.Health.Latitude;
            record.Longitude = command.Health.Longitude;
            // Moving is cast to a nullable int for storage.
            record.Moving = (int?) command.Health.Moving;
            record.Speed = command.Health.Speed;
            record.Timestamp = command.Health.Timestamp;
            record.UserId = command.Health.UserId;
            record.VerticalAccuracy = command.Health.VerticalAccuracy;

            await dbConnection.UpdateAsync(record);
          }
        }
        catch (Exception ex)
        {
          // As in the status handler, errors are logged and not rethrown.
          Log.Error(ex);
        }
      }
    }
  }
}
