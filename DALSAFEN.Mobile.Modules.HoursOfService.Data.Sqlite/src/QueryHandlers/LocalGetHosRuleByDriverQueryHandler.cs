/*
 * Looks up the locally stored HOS rule set tied to a driver and returns it with the stored row's
 * timestamp. The first HosRuleSetRecord whose OperatorId equals the driver's Id is mapped by
 * AutoMapper into a HosRuleSetBase. Its work-location landmark is rebuilt from the record's
 * separate WorkLocation columns, and both are wrapped in a DatedCache. No table lock is taken. A
 * null query or driver, a missing row, or any logged exception all give null.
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
    internal class LocalGetHosRuleByDriverQueryHandler : ILocalQueryHandler<GetHosRuleByDriverQuery, IDatedCache<IHosRuleSetWithInspectionTemplateIds>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalGetHosRuleByDriverQueryHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task<IDatedCache<IHosRuleSetWithInspectionTemplateIds>> HandleAsync(GetHosRuleByDriverQuery query)
        {
            // Stays null unless a matching row is found, which makes it the result on every miss
            // and failure path.
            DatedCache<IHosRuleSetWithInspectionTemplateIds> ruleSet = null;
            try
            {
                if (query?.Driver != null)
                {
                    IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                    // No ordering is applied, so if several rows share the operator id, the one
                    // returned is whichever SQLite yields first.
                    HosRuleSetRecord record = await dbConnection
                        .Table<HosRuleSetRecord>()
                        .Where(record => record.OperatorId == query.Driver.Id)
                        .FirstOrDefaultAsync();
                    if (record != null)
                    {
                        HosRuleSetBase hosRuleSet = _mapper.Map<HosRuleSetBase>(record);
                        // Latitude alone decides whether a landmark is built. Missing longitude or
                        // radius then fall back to 0, so a row with latitude 40.5 and no radius
                        // gives RadiusInFeet 0.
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
                Log.Error(ex, "Failed to query HOS rule set by driver");
            }
            return ruleSet;
        }
    }
}
