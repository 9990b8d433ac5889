/*
 * Runs the inspection module's sync. Pending uploads always go out, while downloads happen only
 * for users whose mobile group scopes include the inspect module scope, and the two operations run
 * concurrently.
 */
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.Modules.Inspect.Business
{
    internal class InspectDataSync : IModuleDataSyncService
    {
        private readonly IDataSyncService<IInspection> _inspectionSyncService;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        private const string INSPECT_SCOPE = "inspect:module";


        public InspectDataSync(IDataSyncService<IInspection> inspectionSyncService, ISecurityContextAccessor securityContextAccessor)
        {
            this._inspectionSyncService = inspectionSyncService;
            this._securityContextAccessor = securityContextAccessor;
        }

        
        public Task SyncDataAsync()
        {
            // A null accessor, user or scope list yields false, so the download is skipped instead
            // of throwing.
            var isInspectUser = this._securityContextAccessor?.User?.MobileGroupScopes?.Contains(INSPECT_SCOPE) == true;

            // Both calls start while the array is built, before WhenAll waits, so the upload and
            // download overlap.
            return Task.WhenAll(
                new Task[] 
                { 
                    this._inspectionSyncService.UploadAsync(),
                    isInspectUser ? this._inspectionSyncService.DownloadAsync() : Task.CompletedTask
                });
        }
    }
}
