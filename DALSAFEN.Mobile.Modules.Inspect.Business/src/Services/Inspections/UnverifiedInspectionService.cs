/*
 * Forwards the verification steps for a previously submitted inspection to online handlers. It
 * fetches the unverified inspection for the currently selected asset and form template, sends a
 * verification along with the signature bytes, and records the ids of unresolved components. Each
 * method builds a small private query or command object and passes it to its handler; none of them
 * use a local store.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Inspections
{
    internal class UnverifiedInspectionService : IUnverifiedInspectionService
    {
        private readonly IInspectContextAccessor _inspectContextAccessor;
        private readonly IOnlineQueryHandler<IGetUnverifiedInspectionQuery, IInspection> _onlineQueryHandler;
        private readonly IOnlineCommandHandler<IVerifyInspectionCommand> _verifyCommandHandler;
        private readonly IOnlineCommandHandler<ISaveUnresolvedComponentsCommand> _saveUnresolvedComponentsCommandHandler;

        public UnverifiedInspectionService(IInspectContextAccessor inspectContextAccessor,
            IOnlineQueryHandler<IGetUnverifiedInspectionQuery, IInspection> onlineQueryHandler,
            IOnlineCommandHandler<IVerifyInspectionCommand> verifyCommandHandler,
            IOnlineCommandHandler<ISaveUnresolvedComponentsCommand> saveUnresolvedComponentsCommandHandler)
        {
            _inspectContextAccessor = inspectContextAccessor;
            _onlineQueryHandler = onlineQueryHandler;
            _verifyCommandHandler = verifyCommandHandler;
            _saveUnresolvedComponentsCommandHandler = saveUnresolvedComponentsCommandHandler;
        }

        public async Task<IInspection> GetUnverifiedInspectionAsync()
        {
            // Both SelectedAsset and SelectedFormTemplate must be set on the context before this
            // call, because their Ids are read with no null check.
            IGetUnverifiedInspectionQuery query = new GetUnverifiedQuery(_inspectContextAccessor.SelectedAsset.Id, _inspectContextAccessor.SelectedFormTemplate.Id);
            IOnlineResult<IInspection> result = await _onlineQueryHandler.HandleAsync(query);
            // Only Result is passed on. The IsSuccessful flag is not examined, so the caller gets
            // whatever Result holds after a failed query.
            return result.Result;
        }

        public Task VerifyInspectionAsync(IInspection inspection, byte[] signatureBytes)
        {
            IVerifyInspectionCommand command = new VerifyInspectionCommand(inspection, signatureBytes);
            // The handler's task is returned without awaiting, so any exception appears where the
            // caller awaits it.
            return _verifyCommandHandler.HandleAsync(command);
        }

        public async Task SaveUnresolvedComponents(int inspectionId, List<int> componentIds)
        {
            ISaveUnresolvedComponentsCommand command = new SaveUnresolvedComponentsCommand(inspectionId, componentIds);
            // Awaited here, so a failure surfaces inside this method before it returns.
            await _saveUnresolvedComponentsCommandHandler.HandleAsync(command);
        }

        /// <summary>
        /// The query is keyed by both asset and template, so each pair looks up its own unverified
        /// inspection.
        /// </summary>
        private class GetUnverifiedQuery : IGetUnverifiedInspectionQuery
        {
            public int AssetId { get; private set; }

            public int FormTemplateId { get; private set; }

            public GetUnverifiedQuery(int assetId, int formTemplateId)
            {
                AssetId = assetId;
                FormTemplateId = formTemplateId;
            }
        }

        /// <summary>
        /// Carries the inspection and its signature bytes together in one online command.
        /// </summary>
        private class VerifyInspectionCommand : IVerifyInspectionCommand
        {
            public IInspection Inspection { get; private set; }

            public byte[] SignatureBytes { get; private set; }

            public VerifyInspectionCommand(IInspection inspection, byte[] signatureBytes)
            {
                Inspection = inspection;
                SignatureBytes = signatureBytes;
            }
        }

        private class SaveUnresolvedComponentsCommand : ISaveUnresolvedComponentsCommand
        {
            public int InspectionId { get; private set; }
            /// <summary>
            /// The caller's list is stored by reference, not copied, so changes made to it after
            /// construction are visible to the handler.
            /// </summary>
            public List<int> ComponentIds { get; private set; }

            public SaveUnresolvedComponentsCommand(int inspectionId, List<int> componentIds)
            {
                InspectionId = inspectionId;
                ComponentIds = componentIds;
            }
        }
    }
}
