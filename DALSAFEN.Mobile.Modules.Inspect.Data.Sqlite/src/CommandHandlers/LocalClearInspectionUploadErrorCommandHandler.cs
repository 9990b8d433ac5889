/*
 * Clears the upload-error flag on one locally stored completed inspection by running a
 * parameterized UPDATE on the shared SQLite connection, with the command's LocalInspectionId bound
 * to the single ? placeholder.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Data;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalClearInspectionUploadErrorCommandHandler : ILocalCommandHandler<ClearInspectionUploadErrorCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalClearInspectionUploadErrorCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(ClearInspectionUploadErrorCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();

            await dbConnection.ExecuteAsync(ClearInspectionUploadError, command.LocalInspectionId);
        }

        /// <summary>
        /// Only HasUploadError is reset; the UploadError text written by the mark-with-upload-error
        /// handler stays in the row.
        /// </summary>
        private const string ClearInspectionUploadError =
            "UPDATE CompletedInspection SET " +
            "HasUploadError = false " +
            "WHERE CompletedInspection.Id = ?";
    }
}
