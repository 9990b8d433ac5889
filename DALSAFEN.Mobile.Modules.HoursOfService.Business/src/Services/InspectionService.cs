/*
 * Prompts the operator to perform vehicle and trailer inspections when a trip starts or ends, and
 * lets callers check for or start pending post-trip inspections by hand. For trip events, the
 * trip's vehicle and trailer are resolved and the required templates are read from the rules
 * service. A prompt is skipped if a recent inspection is on record. Otherwise a pop-up is shown
 * under a shared semaphore, an inspection request message is dispatched, and the code waits until
 * the state machine returns to a state from the assembly it started in. Static fields hold state
 * across instances: the one-at-a-time semaphore, the last known vehicle used for trailer-only
 * inspections, and the bypass flag. Init must run before any trip or asset events are handled;
 * pre-trip handling first waits, up to InspectionTimeout, for a running post-trip flow to finish.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    /// <summary>
    /// InspectionService is responsible for prompting the operator for required DVIR 
    /// inspections at various times, especially on pre and post trips.
    /// </summary>
    internal class InspectionService : IInspectionService
    {
        /* If an inspection request is received and it has been have been pending for this time,
         * it will no longer block by waiting, so that a new request can replace it.
         */
        internal static TimeSpan InspectionTimeout = TimeSpan.FromMinutes(30);

        // setting this to true will skip post trip inspections
        internal static bool _bypassPostTripInspections = false;

        // After a post trip inspection is requested, trip start is delayed until the inspection completes 
        private TaskCompletionSource<bool> _postTripInProgress;  // signal only; completes with a new value per event

        // allow only one inspection at a time
        internal static SemaphoreSlim _inspectionInProgress = new SemaphoreSlim(1);

        // keep track of the most recent vehicle, for use in trailer events when vehicle asset is not designated
        internal static IMotorCarrierVehicle _mostRecentVehicleAsset;

        /// <summary>
        /// Injected collaborators, assigned once in the constructor and never replaced.
        /// </summary>
        readonly IHosRulesService _hosRulesService;
        readonly IVehicleContextService _vehicleContextService;
        readonly IVehicleHistoryService _vehicleHistoryService;
        readonly IMotorCarrierVehicleListService _vehicleListService;
        readonly IDriverLogService _driverLogService;
        readonly IMessageDispatcher _messageDispatcher;
        readonly IPopUpService _popUpService;
        readonly IStateMachine _stateMachine;
        readonly IInspectionHistoryService _inspectionHistoryService;
        readonly IDriverContextService _driverContextService;

        /// <summary>
        /// Instance wrapper over the static flag, so setting it through any instance affects every
        /// instance; Init's driver-change handler resets it to false.
        /// </summary>
        public bool BypassPostTripInspections { get => _bypassPostTripInspections; set => _bypassPostTripInspections = value; }

        /// <summary>
        /// Only stores the dependencies; no event is subscribed until Init is called.
        /// </summary>
        public InspectionService(
            IHosRulesService hosRulesService,
            IVehicleContextService vehicleContextService,
            IVehicleHistoryService vehicleHistoryService,
            IMotorCarrierVehicleListService vehicleListService,
            IDriverLogService driverLogService,
            IMessageDispatcher messageDispatcher,
            IPopUpService popUpService,
            IStateMachine stateMachine,
            IInspectionHistoryService inspectionHistoryService,
            IDriverContextService driverContextService)
        {
            _hosRulesService = hosRulesService;
            _vehicleContextService = vehicleContextService;
            _vehicleHistoryService = vehicleHistoryService;
            _vehicleListService = vehicleListService;
            _driverLogService = driverLogService;
            _messageDispatcher = messageDispatcher;
            _popUpService = popUpService;
            _stateMachine = stateMachine;
            _inspectionHistoryService = inspectionHistoryService;
            _driverContextService = driverContextService;
        }

        /// <summary>
        /// Wires up trip, asset and driver events; calling it again would attach every handler a
        /// second time, so each event would prompt twice.
        /// </summary>
        public void Init()
        {
            // this may be null at first
            _mostRecentVehicleAsset = _vehicleContextService.CurrentVehicle;

            _vehicleHistoryService.TripStarted += VehicleHistoryService_TripStarted;
            _vehicleHistoryService.TripEnded += VehicleHistoryService_TripEnded;

            _vehicleContextService.CurrentVehicleChanged += VehicleContextService_CurrentVehicleChanged;
            _vehicleContextService.CurrentTrailerChanged += VehicleContextService_CurrentTrailerChanged;

            // A new driver clears the bypass, so their trips get post-trip prompts again even if
            // the previous driver had them skipped.
            _driverContextService.CurrentDriverChanged += (object sender, IDriver e) => 
            {
                BypassPostTripInspections = false;
            };
        }

        /// <summary>
        /// As an async void event handler, it runs on after the raiser returns from its first
        /// await, and nothing awaits its completion; the vehicle prompt, then the trailer prompt,
        /// are awaited in turn.
        /// </summary>
        async void VehicleHistoryService_TripStarted(object sender, TripChangedEventArgs details)
        {
            Log.Debug("Inspect service | trip started");

            // the trip may or may not have a vehicle designated; get the last one to be used with it if not
            var vehicle = await GetVehicleAssetAsync(details.Trip);
            var trailer = await GetTrailerAssetAsync(details.Trip);

            // Rules are read once here, before any wait, so a rule change during the post-trip
            // wait is not seen by this trip start.
            var inspectionRules = _hosRulesService.GetRequiredInspections();

            // Once any trip has ended the field stays set; if that post-trip flow already
            // finished, its task is complete and WhenAny returns at once.
            if (_postTripInProgress != null)
            {
                Log.Verbose("InspectService | Post Trip inspection is in progress, waiting before starting pre trip inspection");

                // Whichever task finishes first wins: if the post-trip dialog stays open for 45
                // minutes, the 30-minute delay completes first and pre-trip prompting goes ahead
                // anyway.
                var triggered = await Task.WhenAny(new[] { Task.Delay(InspectionTimeout), _postTripInProgress.Task });  // delay or event completion

                Log.Verbose("InspectService | Post trip inspection completed, continuing with pre trip inspection");

                // The winner is identified by reference, so only a timeout writes the warning; the
                // verbose line above is logged in both cases.
                if (!ReferenceEquals(triggered, _postTripInProgress.Task))
                {
                    Log.Warning(
                        $"Post trip inspections were active for over {InspectionTimeout} - Raising Pre trip inspections");
                }
            }

            // pre trip inspections
            if (inspectionRules.PreTripAssetFormTemplateId.HasValue && vehicle != null && details.AssetChanged)
            {
                // Prompts only when a pre-trip vehicle template exists, a vehicle was resolved,
                // and the vehicle changed for this trip.
                await RequestPreTripVehicleInspection(vehicle, inspectionRules.PreTripAssetFormTemplateId.Value, details.Trip.MobileId);
            }
            else
            {
                // Reached when any of the three conditions fails; each failing one is named in the
                // log.
                RecordWhyInspectionNotRequested(
                    isPreTrip: true,
                    isVehicleInspection: true,
                    inspectionTemplate: inspectionRules.PreTripAssetFormTemplateId,
                    wasNull: vehicle == null,
                    didChange: details.AssetChanged);
            }
            if (inspectionRules.PreTripTrailerFormTemplateId.HasValue && trailer != null && details.TrailerChanged)
            {
                // The vehicle may be null here; for a trailer whose core asset ID is Guid.Empty,
                // later steps fall back to the last known vehicle.
                await RequestPreTripTrailerInspection(vehicle, trailer, inspectionRules.PreTripTrailerFormTemplateId.Value, details.Trip.MobileId);
            }
            else
            {
                RecordWhyInspectionNotRequested(
                    isPreTrip: true,
                    isVehicleInspection: false,
                    inspectionTemplate: inspectionRules.PreTripTrailerFormTemplateId,
                    wasNull: trailer == null,
                    didChange: details.TrailerChanged);
            }

            // Called whether or not any inspection was requested, and with null assets if none
            // were resolved.
            _inspectionHistoryService.TripInspectionsComplete(vehicle, trailer);
        }

        async void VehicleHistoryService_TripEnded(object sender, TripChangedEventArgs details)
        {
            Log.Debug("Inspect service | trip ended");

            // Returns before a new completion source is created, so a following trip start waits
            // on nothing new.
            if (BypassPostTripInspections)
            {
                Log.Info("InspectService | App seems to be closed - skipping post trip inspection(s)");
                return;
            }

            // Created before the first await so that a trip start raised while this handler runs
            // finds it and waits for it.
            _postTripInProgress = new TaskCompletionSource<bool>();

            // the trip may or may not have a vehicle designated; get the last one to be used with it if not
            var vehicle = await GetVehicleAssetAsync(details.Trip);
            var trailer = await GetTrailerAssetAsync(details.Trip);
            // Rules are read after the asset lookups, at the time this trip end is handled.
            var inspectionRules = _hosRulesService.GetRequiredInspections();

            // post trip inspections
            if (inspectionRules.PostTripAssetFormTemplateId.HasValue && details.AssetChanged && vehicle != null)
            {
                // Same three conditions as for pre-trip, using the post-trip vehicle template.
                await RequestPostTripVehicleInspection(vehicle, inspectionRules.PostTripAssetFormTemplateId.Value, details.Trip.MobileId);
            }
            else
            {
                RecordWhyInspectionNotRequested(
                    isPreTrip: false,
                    isVehicleInspection: true,
                    inspectionTemplate: inspectionRules.PostTripAssetFormTemplateId,
                    wasNull: vehicle == null,
                    didChange: details.AssetChanged);
            }
            if (inspectionRules.PostTripTrailerFormTemplateId.HasValue && details.TrailerChanged && trailer != null)
            {
                // Runs after the vehicle inspection has returned, so trailer and vehicle post-trip
                // prompts never share the screen from this handler.
                await RequestPostTripTrailerInspection(vehicle, trailer, inspectionRules.PostTripTrailerFormTemplateId.Value, details.Trip.MobileId);
            }
            else
            {
                RecordWhyInspectionNotRequested(
                    isPreTrip: false,
                    isVehicleInspection: false,
                    inspectionTemplate: inspectionRules.PostTripTrailerFormTemplateId,
                    wasNull: trailer == null,
                    didChange: details.TrailerChanged);
            }

            _inspectionHistoryService.TripInspectionsComplete(vehicle, trailer);
            // Releases any trip-start handler waiting above; if an earlier step here throws, this
            // line is not reached and the waiter proceeds only after InspectionTimeout.
            _postTripInProgress.TrySetResult(true);
        }

        /// <summary>
        /// Pending means a post-trip vehicle template is set, a current vehicle exists, no recent
        /// post-trip inspection is on record for it with the current trailer, and the driver is on
        /// an active shift; &amp;&amp; short-circuits, so the history and shift lookups are skipped
        /// once an earlier test fails.
        /// </summary>
        public async Task<bool> GetIsVehicleInspectionPendingAsync()
        {
            var inspectionRules = _hosRulesService.GetRequiredInspections();
            return (inspectionRules?.PostTripAssetFormTemplateId != null) &&
                   (_vehicleContextService?.CurrentVehicle != null) &&
                   !await _inspectionHistoryService.HasRecentInspection(
                       _vehicleContextService.CurrentVehicle,
                       _vehicleContextService.CurrentTrailer,
                       inspectionRules.PostTripAssetFormTemplateId.GetValueOrDefault(),
                       isVehicleInspection: true,
                       isPostTripInspection: true) &&
                   await GetIsDriverOnActiveShiftAsync();
        }

        public async Task<bool> GetIsTrailerInspectionPendingAsync()
        {
            var inspectionRules = _hosRulesService.GetRequiredInspections();
            // Same test for trailers; the recency check uses the current vehicle or, when none is
            // set, the last one remembered.
            return (inspectionRules?.PostTripTrailerFormTemplateId != null) &&
                   (_vehicleContextService?.CurrentTrailer != null) &&
                   !await _inspectionHistoryService.HasRecentInspection(
                        _vehicleContextService.CurrentVehicle ?? _mostRecentVehicleAsset,
                        _vehicleContextService.CurrentTrailer,
                        inspectionRules.PostTripTrailerFormTemplateId.GetValueOrDefault(),
                        isVehicleInspection: false,
                        isPostTripInspection: true) &&
                   await GetIsDriverOnActiveShiftAsync();
        }

        /// <summary>
        /// Starts a post-trip vehicle inspection directly, with no pop-up and without taking the
        /// shared semaphore; nothing happens unless a template, a current vehicle and a current
        /// history entry all exist.
        /// </summary>
        public async Task StartVehiclePostTripInspectionAsync()
        {
            var inspectionRules = _hosRulesService.GetRequiredInspections();
            var vehicleHistoryEntry = await _vehicleHistoryService.GetCurrentAsync();
            if (inspectionRules?.PostTripAssetFormTemplateId != null &&
                _vehicleContextService?.CurrentVehicle != null &&
                vehicleHistoryEntry != null)
            {
                // The trip ID comes from the current history entry, and the call returns only once
                // the state machine is back in the starting module or the vehicle or trailer
                // changes.
                await PerformInspectionAsync(
                    _vehicleContextService?.CurrentVehicle,
                    _vehicleContextService?.CurrentTrailer,
                    isVehicleInspection: true,
                    inspectionRules.PostTripAssetFormTemplateId.Value,
                    isPostTrip: true,
                    vehicleHistoryEntry.MobileId);
                // Remembered before clearing, so later trailer inspections without a vehicle can
                // still use this vehicle.
                _mostRecentVehicleAsset = _vehicleContextService.CurrentVehicle;
                // Clearing the current vehicle is done only after the inspection wait has
                // finished.
                await _vehicleContextService.SetCurrentVehicleAsync(null);
            }
        }

        /// <summary>
        /// Trailer counterpart of the manual vehicle start; it passes the trailer name as the
        /// trailer number and clears the current trailer afterwards.
        /// </summary>
        public async Task StartTrailerPostTripInspectionAsync()
        {
            var inspectionRules = _hosRulesService.GetRequiredInspections();
            var vehicleHistoryEntry = await _vehicleHistoryService.GetCurrentAsync();
            if (inspectionRules?.PostTripTrailerFormTemplateId != null &&
                _vehicleContextService?.CurrentTrailer != null &&
                vehicleHistoryEntry != null)
            {
                await PerformInspectionAsync(
                    _vehicleContextService?.CurrentVehicle,
                    _vehicleContextService?.CurrentTrailer,
                    isVehicleInspection: false,
                    inspectionRules.PostTripTrailerFormTemplateId.Value,
                    isPostTrip: true,
                    vehicleHistoryEntry.MobileId,
                    _vehicleContextService?.CurrentTrailer?.Name);
                await _vehicleContextService.SetCurrentTrailerAsync((IMotorCarrierAsset)null);
            }
        }

        public void RequestAssetInspectionHistoryDialog(Guid? coreAssetId, DateTime dateTime, DateTimeOffset maxHistory)
        {
            // Only fills the message and hands it to the dispatcher; no reply is awaited.
            var inspectionHistoryDialogMessage = new ViewAssetInspectionHistoryMessage(null)
            {
                CoreAssetId = coreAssetId,
                SelectedDate = dateTime,
                MaxHistoryDateTime = maxHistory
            };
            _messageDispatcher.Dispatch(inspectionHistoryDialogMessage);
        }

        /// <summary>
        /// An asset ID of 0 is treated as no vehicle and gives null; otherwise the list service's
        /// result is returned as is, which may also be null.
        /// </summary>
        async Task<IMotorCarrierVehicle> GetVehicleAssetAsync(IVehicleHistoryEntry trip)
        {
            // hitting a 0 here - a vehicle ID should never be zero,
            // at least at this point (maybe it will be with trailer only logging?)
            if ((trip != null) && (trip.AssetId != 0))
            {
                var vehicle = await _vehicleListService.GetDriverLogVehicle(trip.AssetId);
                return vehicle;
            }

            return null;
        }

        /// <summary>
        /// A non-zero trailer ID is looked up in the current trailer list; if it is not found the
        /// result is null, and the name-only branch below is not tried.
        /// </summary>
        async Task<IMotorCarrierAsset> GetTrailerAssetAsync(IVehicleHistoryEntry trip)
        {
            // this asset may or may not be found in the list of motor carrier assets
            // we search for it there though, in case there are more fields (i.e. dims)

            if (trip != null && trip.TrailerId != 0)
            {
                // Null-conditional access tolerates a null list and null entries; FirstOrDefault
                // gives null when no ID matches.
                var trailer = (await _vehicleListService.GetCurrentMotorCarrierTrailersAsync())?.FirstOrDefault(t => t?.Id == trip.TrailerId);
                return trailer;
            }
            else if (!string.IsNullOrEmpty(trip?.TrailerName))
            {
                // use just the name when we don't have an asset Id
                return new DomainMotorCarrierAsset { Name = trip.TrailerName };
            }

            // Reached when the trip is null, or has no trailer ID and no trailer name.
            return null;
        }

        /// <summary>
        /// The four wrappers differ only in flags, texts and whether a trailer is passed; each
        /// inserts the asset's name into the localized message.
        /// </summary>
        async Task RequestPreTripVehicleInspection(IMotorCarrierVehicle vehicle, int inspectionTemplateId, Guid tripId)
        {
            await RequestPerformInspection(
                vehicle,
                null,
                inspectionTemplateId,
                tripId,
                isVehicleInspection: true,
                isPostTripInspection: false,
                messageTitle: Strings.DVIR_PreTrip_Title,
                messageText: string.Format(Strings.DVIR_PreTrip_Message_With_Asset_Name, vehicle?.Name),
                messageAcceptText: Strings.DVIR_PreTrip_Start_Button);
        }

        async Task RequestPostTripVehicleInspection(IMotorCarrierVehicle vehicle, int inspectionTemplateId, Guid tripId)
        {
            await RequestPerformInspection(
                vehicle,
                null,
                inspectionTemplateId,
                tripId,
                isVehicleInspection: true,
                isPostTripInspection: true,
                messageTitle: Strings.DVIR_PostTrip_Title,
                messageText: string.Format(Strings.DVIR_PostTrip_Message_With_Asset_Name, vehicle?.Name),
                messageAcceptText: Strings.DVIR_PostTrip_Start_Button);
        }

        /// <summary>
        /// The vehicle is passed along with the trailer so a trailer inspection can still report
        /// under a vehicle when the trailer lacks a core asset ID.
        /// </summary>
        async Task RequestPreTripTrailerInspection(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer, int inspectionTemplateId, Guid tripId)
        {
            await RequestPerformInspection(
              vehicle,
              trailer,
              inspectionTemplateId,
              tripId,
              isVehicleInspection: false,
              isPostTripInspection: false,
              messageTitle: Strings.DVIR_PreTrip_Title,
              messageText: string.Format(Strings.DVIR_PreTripTrailer_Message_With_Asset_Name, trailer?.Name),
              messageAcceptText: Strings.DVIR_PreTripTrailer_Start_Button);
        }

        async Task RequestPostTripTrailerInspection(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer, int inspectionTemplateId, Guid tripId)
        {
            await RequestPerformInspection(
              vehicle,
              trailer,
              inspectionTemplateId,
              tripId,
              isVehicleInspection: false,
              isPostTripInspection: true,
              messageTitle: Strings.DVIR_PostTrip_Title,
              messageText: string.Format(Strings.DVIR_PostTripTrailer_Message_With_Asset_Name, trailer?.Name),
              messageAcceptText: Strings.DVIR_PostTripTrailer_Start_Button);

        }

        /// <summary>
        /// Checks inspection history, then takes the semaphore, asks the operator and runs the
        /// inspection; the semaphore is held until the inspection returns, so other prompts queue
        /// behind it.
        /// </summary>
        async Task RequestPerformInspection(
            IMotorCarrierVehicle vehicle,
            IMotorCarrierAsset trailer,
            int inspectionTemplateId,
            Guid tripId,
            bool isVehicleInspection,
            bool isPostTripInspection,
            string messageTitle,
            string messageText,
            string messageAcceptText)
        {
            bool enteredSection = false;

            var asset = vehicle;
            // For a post-trip trailer this starts as "Post-Trip Trailer inspection for ", and a
            // name and ID are appended below.
            string inspectionDescription = (isPostTripInspection ? "Post-Trip" : "Pre-Trip") + " " +
                (isVehicleInspection ? "Vehicle" : "Trailer") + " inspection for ";
            // A trailer whose core asset ID is Guid.Empty is checked for recent inspections
            // against the last known vehicle instead of the passed vehicle.
            if (!isVehicleInspection && trailer?.CoreAssetId == Guid.Empty)
            {
                asset = _mostRecentVehicleAsset;
                inspectionDescription += $"{trailer?.Name} using asset {vehicle?.Name} [{vehicle?.CoreAssetId}]"; 
            }
            else if (isVehicleInspection)
            {
                inspectionDescription += $"{vehicle?.Name} [{vehicle?.CoreAssetId}]";
            }
            else if (!isVehicleInspection)
            {
                inspectionDescription += $"{trailer?.Name} [{trailer?.CoreAssetId}]";
            }

            // A recent matching inspection ends the request here, before the semaphore is taken or
            // any pop-up is shown.
            if (await _inspectionHistoryService.HasRecentInspection(
                asset,
                trailer,
                inspectionTemplateId,
                isVehicleInspection,
                isPostTripInspection))
            {
                Log.Debug("InspectService | Skipping " + inspectionDescription + " inspection as one was already completed for this recently");
                return;
            }

            try
            {
                // After waiting InspectionTimeout without getting the semaphore, this yields false
                // and the prompt is shown anyway, so a stale inspection cannot hold back new
                // requests forever.
                enteredSection = await _inspectionInProgress.WaitAsync(InspectionTimeout);

                // A true result is treated as the operator's consent; the fourth argument is the
                // cancel button text.
                if (await _popUpService.DisplayAlert(messageTitle, messageText, messageAcceptText, Strings.DVIR_Cancel_Button))
                {
                    Log.Verbose($"InspectService | Operator consented to perform {inspectionDescription} for template {inspectionTemplateId}");
                    // Awaited to the end of the inspection, which keeps the semaphore held for
                    // that whole time.
                    await PerformInspectionAsync(vehicle, trailer, isVehicleInspection, inspectionTemplateId, isPostTripInspection, tripId, trailer?.Name);
                    Log.Verbose($"InspectService | Finished {inspectionDescription} for template {inspectionTemplateId}");
                }
                else
                {
                    Log.Info($"InspectService | Operator declined to perform {inspectionDescription} for template {inspectionTemplateId}");
                }
            }
            catch (Exception e)
            {
                // Any exception from the pop-up or the inspection is logged and swallowed, so the
                // calling trip handler goes on to its next inspection.
                Log.Error(e, null);
            }
            finally
            {
                // Release runs only when the wait succeeded; releasing after a timed-out wait
                // would raise the count to two and let two prompts run at once.
                if (enteredSection)
                {
                    _inspectionInProgress.Release();
                }
            }
        }

        /// <summary>
        /// Picks the asset the request is filed under, dispatches the request and waits for the
        /// state machine to come back to the module it started in.
        /// </summary>
        async Task PerformInspectionAsync(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer, bool isVehicleInspection, int inspectionTemplateId, bool isPostTrip, Guid tripId, string trailerNumber = null)
        {
            // Captured before dispatch because the request may move the state machine into another
            // module; returning to any state from this assembly ends the wait.
            var originalStateAssemblyName = _stateMachine.CurrentState?.GetType().Assembly;

            IMotorCarrierAsset hosAsset = vehicle;
            // Trailer inspections use the trailer itself only when it has a non-empty core asset
            // ID; otherwise the vehicle is used.
            if (trailer != null && trailer.CoreAssetId != Guid.Empty && !isVehicleInspection)
            {
                hosAsset = trailer;
            }

            // HOS trips need a core asset ID. When pre/post trip is designated by
            // trailer, but the associated vehicle is not known, the last known vehicle
            // should be provided for the trailer's core asset ID.
            if (hosAsset == null && !isVehicleInspection && trailer?.CoreAssetId == Guid.Empty)
            {
                // Example: trailer inspection, vehicle null, trailer ID Guid.Empty, so the request
                // is filed under the last known vehicle.
                hosAsset = _mostRecentVehicleAsset;
            }

            // Without an asset nothing is dispatched and there is no wait, so the caller goes on
            // at once.
            if (hosAsset == null)
            {
                Log.Error("Could not determine a core asset ID for this " + (isVehicleInspection ? "vehicle" : "trailer") + " inspection. Skipping inspection on " + (isVehicleInspection ? vehicle?.Name : trailerNumber));
                return;
            }

            // request inspection conducted in the DVIR module
            var message = new InspectionRequestMessage(null)
            {
                AssetName = hosAsset.Name,
                BranchName = hosAsset.BranchName,
                CoreAsssetId = hosAsset.CoreAssetId,
                InspectionTemplateId = inspectionTemplateId,
                IsPostTrip = isPostTrip,
                IsTrailer = !isVehicleInspection,
                TrailerNumber = trailerNumber,
                HoursOfServiceAssetTripId = tripId
            };
            var trailerString = string.IsNullOrEmpty(trailerNumber) ? string.Empty : " and trailer number " + trailerNumber;
            Log.Info("Attempting to start " + (isPostTrip ? "Post-Trip" : "Pre-Trip") + " inspection for " + (isVehicleInspection ? "Vehicle" : "Trailer") + " " + message.AssetName + " " + $"with template {message.InspectionTemplateId}" + trailerString);
            // Dispatch is passed in as a callback so the handlers are attached before the message
            // is sent, and a state change raised during dispatch is not missed.
            await WaitToReturnToHos(originalStateAssemblyName, () => _messageDispatcher.Dispatch(message), inspectionTemplateId);
        }

        /// <summary>
        /// Completes with true when a state from the source assembly becomes current, or false when
        /// the vehicle or trailer changes; there is no timeout, and the result is not read by the
        /// caller.
        /// </summary>
        async Task WaitToReturnToHos(Assembly source, Action whileWaiting, int? inspectionTemplateId)
        {
            // need to block until we return back to the HOS module
            var returnedToHos = new TaskCompletionSource<bool>();

            void applicationStateChanged(object sender, ApplicationStateChangedEventArgs args)
            {
                // Any state type from the same assembly counts, not only the state that was
                // current before.
                if (_stateMachine.CurrentState?.GetType().Assembly == source)
                {
                    Log.Verbose($"InspectService | state changed to {_stateMachine.CurrentState?.GetType()?.Name}, in expected module, considering inspection {inspectionTemplateId} complete");
                    // TrySetResult lets later state changes arrive without throwing once the task
                    // is complete.
                    returnedToHos.TrySetResult(true);
                }
                else
                {
                    Log.Verbose($"InspectService | state changed to {_stateMachine.CurrentState?.GetType()?.Name}, but not to expected assembly");
                }
            }
            _stateMachine.ApplicationStateChanged += applicationStateChanged;

            void vehicleContextService_CurrentVehicleOrTrailerChanged(IMotorCarrierVehicle newAsset, IMotorCarrierAsset newTrailer)
            {
                Log.Warning($"InspectService | Asset or trailer changed while waiting for an inspection to complete. This shouldn't happen, but since it has, stop waiting for inspection template " +
                    $"{inspectionTemplateId} to complete so that other inspection prompts will appear.");
                // Any vehicle or trailer change ends the wait, so a later prompt is not blocked by
                // this one.
                returnedToHos.TrySetResult(false);
            }
            _vehicleContextService.CurrentVehicleOrTrailerChanged += vehicleContextService_CurrentVehicleOrTrailerChanged;

            // do whatever must be done to allow us to return to HOS
            whileWaiting?.Invoke();

            // wait for inspection to be complete
            Log.Info("InspectService | Waiting for return to HOS module, inspection starting");
            await returnedToHos.Task;
            Log.Info("InspectService | Finished waiting for return to HOS module, inspection complete");
            // Both handlers stay attached until the await ends and are removed only afterwards.
            _stateMachine.ApplicationStateChanged -= applicationStateChanged;
            _vehicleContextService.CurrentVehicleOrTrailerChanged -= vehicleContextService_CurrentVehicleOrTrailerChanged;
        }

        /// <summary>
        /// Looks at the last section of the last shift in the current log cycle; a null log, no
        /// shifts or no sections give false.
        /// </summary>
        async Task<bool> GetIsDriverOnActiveShiftAsync()
        {
            var currentLog = await _driverLogService.GetCurrentDriverLogCycleAsync();
            var lastShift = currentLog?.Shifts?.LastOrDefault();
            var lastSection = lastShift?.Sections?.LastOrDefault();

            // True only when that last section's type is ActiveDutyPeriod; any other type falls to
            // the default arm.
            return lastSection != null &&
                   lastShift.Sections.LastOrDefault().SectionType switch
                   {
                       HosDriverLogSectionType.ActiveDutyPeriod or HosDriverLogSectionType.ActiveDutyPeriod or HosDriverLogSectionType.ActiveDutyPeriod => true,
                       _ => false
                   };
        }

        /// <summary>
        /// Requests history for the outgoing vehicle when post-trip vehicle inspections are
        /// required, and for the incoming one when pre-trip vehicle inspections are required.
        /// </summary>
        void VehicleContextService_CurrentVehicleChanged(IMotorCarrierVehicle oldAsset, IMotorCarrierVehicle newAsset)
        {
            var inspectionRules = _hosRulesService.GetRequiredInspections();
            if (inspectionRules?.PostTripAssetFormTemplateId != null)
            {
                DownloadInspectionsFor(oldAsset?.CoreAssetId);
            }
            if (inspectionRules?.PreTripAssetFormTemplateId != null)
            {
                DownloadInspectionsFor(newAsset?.CoreAssetId);
            }
        }

        /// <summary>
        /// Same as the vehicle handler, using the trailer templates.
        /// </summary>
        void VehicleContextService_CurrentTrailerChanged(IMotorCarrierAsset oldTrailer, IMotorCarrierAsset newTrailer)
        {
            var inspectionRules = _hosRulesService.GetRequiredInspections();
            if (inspectionRules?.PostTripTrailerFormTemplateId != null)
            {
                DownloadInspectionsFor(oldTrailer?.CoreAssetId);
            }
            if (inspectionRules?.PreTripTrailerFormTemplateId != null)
            {
                DownloadInspectionsFor(newTrailer?.CoreAssetId);
            }
        }

        /// <summary>
        /// Null IDs and Guid.Empty are ignored, so clearing an asset or a name-only trailer sends
        /// nothing.
        /// </summary>
        void DownloadInspectionsFor(Guid? coreAssetId)
        {
            if (coreAssetId.HasValue && coreAssetId != Guid.Empty)
            {
                var ruleSet = _hosRulesService.GetCurrentRuleSet();
                // The window reaches back the rule set's week length from the local time now; for
                // example, WeekDurationDays of 7 gives seven days back, and with no rule set it is
                // eight days.
                var lastCycleStartTime = DateTimeOffset.Now.AddDays(ruleSet != null ? -ruleSet.WeekDurationDays : -8);
                var downloadMessage = new DownloadAssetInspectionHistoryMessage(null)
                {
                    CoreAsssetId = coreAssetId,
                    MaxHistoryDateTime = lastCycleStartTime
                };
                _messageDispatcher.Dispatch(downloadMessage);
            }
        }

        /// <summary>
        /// Called only when at least one condition failed, so at least one reason is added;
        /// example: no template and no change logs "...Skipping PreTrip Vehicle inspection because
        /// no inspection template was set, and vehicle did not change".
        /// </summary>
        void RecordWhyInspectionNotRequested(bool isPreTrip, bool isVehicleInspection, int? inspectionTemplate, bool wasNull, bool didChange)
        {
            var reasons = new List<string>();
            var message = new StringBuilder("InspectService | Skipping ");
            message.Append(isPreTrip ? "PreTrip " : "PostTrip ");
            message.Append(isVehicleInspection ? "Vehicle " : "Trailer ");
            message.Append("inspection because ");

            if (inspectionTemplate is null)
            {
                reasons.Add("no inspection template was set");
            }
            if (!didChange)
            {
                reasons.Add(isVehicleInspection ? "vehicle did not change" : "trailer did not change");
            }
            if (wasNull)
            {
                reasons.Add(isVehicleInspection ? "vehicle asset was null" : "trailer was null");
            }
            // Reasons appear in a fixed order: template, then change, then null asset.
            message.Append(string.Join(", and ", reasons));

            Log.Info(message.ToString());
        }
    }
}
