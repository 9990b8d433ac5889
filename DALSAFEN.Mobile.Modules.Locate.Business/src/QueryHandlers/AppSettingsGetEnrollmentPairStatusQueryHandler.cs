using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.QueryHandlers
{
    /// <summary>
    /// Reads the pairing status AppSettingsSaveEnrollmentPairStatusCommandHandler stored; the query
    /// may be null, as only one status is kept.
    /// </summary>
    internal class AppSettingsGetEnrollmentPairStatusQueryHandler : ISynchronousQueryHandler<IGetEnrollmentPairStatusQuery, IEnrollmentPairStatus>
    {
        private IApplicationPropertiesManager<DomainEnrollmentPairStatus> _manager;

        public AppSettingsGetEnrollmentPairStatusQueryHandler(IApplicationPropertiesManager<DomainEnrollmentPairStatus> manager)
        {
            _manager = manager;
        }

        public IEnrollmentPairStatus Handle(IGetEnrollmentPairStatusQuery query)
        {
            return _manager.Load(typeof(DomainEnrollmentPairStatus).FullName);
        }
    }
}
