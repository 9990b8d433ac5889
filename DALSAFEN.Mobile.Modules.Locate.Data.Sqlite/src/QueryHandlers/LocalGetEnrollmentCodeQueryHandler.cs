/*
 * Looks up the enrollment code stored for one device by loading every EnrollmentCode row and
 * picking the one whose DeviceId matches the query. It returns the mapped DomainEnrollmentCode, or
 * null when there is no match.
 */
using AutoMapper;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.QueryHandlers
{
    class LocalGetEnrollmentCodeQueryHandler :
        ILocalQueryHandler<IGetEnrollmentCode, IEnrollmentCode>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetEnrollmentCodeQueryHandler(
            IDbConnectionProvider connectionProvider,
            IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IEnrollmentCode> HandleAsync(IGetEnrollmentCode query)
        {
            var records = await (await _connectionProvider.GetConnectionAsync())
                .Table<TableModels.EnrollmentCode>()
                .ToListAsync();

            // Matching uses C# string equality, which is case-sensitive. If several rows share a
            // DeviceId, the first row in the loaded order wins.
            var result = records.FirstOrDefault(record => record.DeviceId == query.DeviceId);

            return result != null ? _mapper.Map<DomainEnrollmentCode>(result) : null;
        }
    }
}
