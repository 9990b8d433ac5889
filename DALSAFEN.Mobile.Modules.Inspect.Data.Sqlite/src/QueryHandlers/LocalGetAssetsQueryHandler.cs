/*
 * Loads the signed-in operator's local asset list from the SQLite store and returns it as IAsset
 * objects. HandleAsync reads the current user from the security context and filters the
 * OperatorAsset table by that user's Id. When the query asks for recent assets only, it also keeps
 * just rows selected in the last seven days. Each matching row is wrapped in the private
 * DomainAsset type. With no signed-in user, or on any exception, the caller gets an empty sequence
 * rather than an error.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;

using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    // Intentionally marked internal since the module's binary cache can have a snapshot of this type. 
    // Make this public if needed.
    internal class LocalGetAssetsQueryHandler : ILocalQueryHandler<IGetAssetsQuery, IEnumerable<IAsset>>
    {
        readonly IDbConnectionProvider _connectionProvider;
        readonly ISecurityContextAccessor _securityContextAccessor;

        public LocalGetAssetsQueryHandler(IDbConnectionProvider connectionProvider, ISecurityContextAccessor securityContextAccessor)
        {
            _connectionProvider = connectionProvider;
            _securityContextAccessor = securityContextAccessor;
        }

        public async Task<IEnumerable<IAsset>> HandleAsync(IGetAssetsQuery query)
        {
            try
            {
                // Without a signed-in user no query runs, and control falls through to the empty
                // result at the end.
                if (_securityContextAccessor.User != null)
                {
                    var connection = await _connectionProvider.GetConnectionAsync();

                    var dbQuery = connection.Table<OperatorAsset>().Where(dbAsset => dbAsset.OperatorId == _securityContextAccessor.User.Id);

                    if (query.RecentAssetsOnly)
                    {
                        // The cutoff is seven days before now in UTC, so at noon UTC on a given
                        // day it is noon UTC seven days earlier. The strict > below leaves out a
                        // LastSelected exactly equal to the cutoff.
                        DateTime recentCutoff = DateTime.UtcNow.AddDays(-7);
                        dbQuery = dbQuery.Where(dbAsset => dbAsset.LastSelected > recentCutoff);
                    }

                    // ToListAsync runs the filtered query against the table, and the outer ToList
                    // fixes the mapped DomainAsset objects so the caller gets a materialized list.
                    return (await dbQuery.ToListAsync()).Select(asset => new DomainAsset(asset)).ToList();
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged here and swallowed, including one from getting the
                // connection, so the method returns the empty sequence below.
                Log.Error(ex, $"{nameof(LocalGetAssetsQueryHandler)}.{nameof(HandleAsync)}()");
            }
            
            return Enumerable.Empty<IAsset>();
        }

        /// <summary>
        /// Snapshot of one OperatorAsset row exposed through IAsset. Retrieved, Odometer,
        /// EngineHours and SerialNumber keep public setters, so they can be changed after
        /// construction.
        /// </summary>
        private class DomainAsset : IAsset
        {
            public int Id { get; }
            public Guid CoreAssetId { get; }
            public string Name { get; }
            public string Description { get; }
            public string ImageUrl { get; }
            public string BranchText { get; }
            public string VIN { get; }
            public string Plate { get; }
            public DateTimeOffset Retrieved { get; set; }

            public double? Odometer { get; set; }
            public double? EngineHours { get; set; }
            public string SerialNumber { get; set; }

            public DomainAsset(OperatorAsset asset)
            {
                this.Id = asset.Id;
                this.CoreAssetId = asset.CoreAssetId;

                this.Name = asset.Name;
                this.Description = asset.Description;
                this.ImageUrl = asset.ImageUrl;
                this.BranchText = asset.BranchText;
                this.VIN = asset.VIN;
                this.Plate = asset.Plate;
                this.Retrieved = asset.Retrieved;
                this.Odometer = asset.Odometer;
                this.EngineHours = asset.EngineHours;
                this.SerialNumber = asset.SerialNumber;
            }
        }
    }
}
