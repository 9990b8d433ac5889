/*
 * Looks up the locally stored HOS rule set tied to a vehicle by matching
 * HosRuleSetRecord.VehicleId against the vehicle's Id and taking the first row found. The row is
 * mapped by AutoMapper into a HosRuleSetBase. It gets a landmark built from its WorkLocation
 * columns when a latitude is present, and is returned inside a DatedCache stamped with the row's
 * Timestamp. No table lock is taken. A null query or vehicle, no matching row, or a logged
 * exception all return null.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetHosRuleByVehicleQueryHandler : ILocalQueryHandler<GetHosRuleByVehicleQuery, IDatedCache<IHosRuleSetWithInspectionTemplateIds>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalGetHosRuleByVehicleQueryHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task<IDatedCache<IHosRuleSetWithInspectionTemplateIds>> HandleAsync(GetHosRuleByVehicleQuery query)
        {
            DatedCache<IHosRuleSetWithInspectionTemplateIds> ruleSet = null;
            try
            {
                // Both the query and its vehicle must be present; otherwise the database is not
                // touched and null is returned.
                if (query?.Vehicle != null)
                {
                    IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                    HosRuleSetRecord record = await dbConnection
                        .Table<HosRuleSetRecord>()
                        .Where(record => record.VehicleId == query.Vehicle.Id)
                        .FirstOrDefaultAsync();
                    if (record != null)
                    {
                        HosRuleSetBase hosRuleSet = _mapper.Map<HosRuleSetBase>(record);
                        // Only latitude is checked, and longitude and radius default to 0 when
                        // null. For example, a latitude with no longitude gives Longitude 0.
                        if (record.WorkLocation_Latitude.HasValue)
                        {
                            hosRuleSet.WorkLocationLandmark = new BaseLandmark()
                            {
                                Latitude = record.WorkLocation_Latitude.GetValueOrDefault(),
                                Longitude = record.WorkLocation_Longitude.GetValueOrDefault(),
                                Name = record.WorkLocation_Name,
                                RadiusInFeet = record.WorkLocation_RadiusInFeet.GetValueOrDefault()
                            };
                        }
                        ruleSet = new DatedCache<IHosRuleSetWithInspectionTemplateIds>()
                        {
                            Value = hosRuleSet,
                            Timestamp = record.Timestamp
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Null-conditional access lets the message be built even when the query or its
                // vehicle is null.
                Log.Error(ex, $"Failed to query HOS rule set by vehicle {query?.Vehicle} [{query?.Vehicle?.Id}]");
            }
            return ruleSet;
        }
    }
}
