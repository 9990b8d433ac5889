/*
 * Decides whether the operator may log out by checking for pending vehicle and trailer
 * inspections, uncertified logs, edit requests and drive time assignments. The inspection lookups
 * and the count refresh run concurrently, and the decision is made only after all three have
 * finished. When anything is open, the state machine is moved to UnfinishedItemsState and logout
 * is refused.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.App.States;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Services
{
    /// <summary>
    /// Registered with RegistrationType.Multiple against IBlockLogoutWhenService and marked
    /// IRegisterInCollection, so it is resolved as one member of a collection of logout checks
    /// rather than as a single service.
    /// </summary>
    [RegisterType(RegistrationType.Multiple, typeof(IBlockLogoutWhenService))]
    internal class BlockLogoutWhenUnfinishedItemExistService : IBlockLogoutWhenService, IRegisterInCollection
    {
        readonly IPendingRequestsContext _pendingRequestsContext;
        readonly IInspectionService _inspectionService;
        readonly IStateMachine _stateMachine;
        readonly IDriverContextService _driverContextService;

        public BlockLogoutWhenUnfinishedItemExistService(IPendingRequestsContext pendingRequestsContext,
                                                         IInspectionService inspectionService,
                                                         IStateMachine stateMachine,
                                                         IDriverContextService driverContextService)
        {
            _pendingRequestsContext = pendingRequestsContext;
            _inspectionService = inspectionService;
            _stateMachine = stateMachine;
            _driverContextService = driverContextService;
        }

        /// <summary>
        /// Returns true to allow logout and false to block it. Blocking also triggers a state
        /// transition, so a false result has already changed the screen.
        /// </summary>
        public async Task<bool> AllowLogoutAsync()
        {
            var pendingVehicleInspection = false;
            var pendingTrailerInspection = false;

            // While driver and co-driver are being switched, every unfinished-item check is
            // skipped and logout is always allowed.
            if (_driverContextService.IsSwitchingDriverAndCoDriver)
            {
                return true;
            }

            // Each StartNew is given an async lambda and so returns a Task<Task>. .Result unwraps
            // the outer task to the inner task that tracks the real await, and WhenAll waits on
            // those inner tasks. The two inspection lambdas write into the captured locals, and
            // RefreshCountsAsync updates the counts read below, so neither may be read before
            // WhenAll completes.
            await Task.WhenAll(
                Task.Factory.StartNew(async () => pendingVehicleInspection = await _inspectionService.GetIsVehicleInspectionPendingAsync())
                    .Result,
                Task.Factory.StartNew(async () =>
                                          pendingTrailerInspection = await _inspectionService.GetIsTrailerInspectionPendingAsync())
                    .Result,
                Task.Factory.StartNew(async () =>
                                          await _pendingRequestsContext.RefreshCountsAsync()).Result);

            // Any single open item is enough to block. For example, one uncertified log with no
            // pending inspections, edit requests or assignments still returns false.
            if (pendingTrailerInspection ||
                pendingVehicleInspection ||
                _pendingRequestsContext.UncertifiedLogsCount > 0 ||
                _pendingRequestsContext.EditRequestCount > 0 ||
                _pendingRequestsContext.DriveTimeAssignmentsCount > 0)
            {
                Log.Info("BlockLogoutWhenUnfinishedItemExistService - Pending items are open. Prompting operator to complete:\r\n" +
                         $"Pending asset inspections: {pendingVehicleInspection}\r\n" +
                         $"Pending trailer inspections: {pendingTrailerInspection}\r\n" +
                         $"Uncertified Logs: {_pendingRequestsContext.UncertifiedLogsCount}\r\n" +
                         $"Pending edit requests: {_pendingRequestsContext.EditRequestCount}\r\n" +
                         $"Pending drive time assignments: {_pendingRequestsContext.DriveTimeAssignmentsCount}\r\n");
                // The transition comes before returning false, so the caller receives the refusal
                // after the unfinished-items screen has already been entered.
                await _stateMachine.TransitionToAsync<UnfinishedItemsState>();
                return false;
            }

            return true;
        }
    }
}
