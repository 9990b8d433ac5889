/*
 * Tracks whether any authorised module currently wants location tracking and raises
 * LocationTrackingStatusChanged when that answer flips. On every active session change it
 * unsubscribes from the previous modules and rebuilds the list from the session's authorised
 * modules that implement IShouldTrackLocation. It then subscribes to each module's change event
 * and recomputes the status, and any later module change recomputes it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public class LocationTrackingModuleManagerService : ILocationTrackingManagerService
    {
        public event Action<bool> LocationTrackingStatusChanged;

        bool _isTracking;
        public bool IsTrackingLocation
        {
            get => _isTracking;
            // Raises the event only on an actual change, so recomputing to the same result stays
            // silent.
            set
            {
                if (value != _isTracking)
                {
                    _isTracking = value;
                    LocationTrackingStatusChanged?.Invoke(value);
                }
            }
        }

        private readonly ISecurityContextAccessor _securityContextAccessor;

        /// <summary>
        /// Holds exactly the modules whose ShouldTrackLocationChanged is currently subscribed.
        /// </summary>
        private List<IShouldTrackLocation> _locationTrackingModules = new List<IShouldTrackLocation>();

        public LocationTrackingModuleManagerService(ISecurityContextAccessor securityContextAccessor)
        {
            _securityContextAccessor = securityContextAccessor;
            // The module list is built from the session at hand (a stored one, after a reboot) and
            // rebuilt on every session change.
            _securityContextAccessor.ActiveSessionChanged += SecurityContextAccessor_ActiveSessionChanged;
            SecurityContextAccessor_ActiveSessionChanged(this, EventArgs.Empty);
        }

        public void RefreshStatus()
        {
            // True if at least one module asks for tracking; an empty list gives false.
            IsTrackingLocation = _locationTrackingModules.Any(source => source.ShouldTrackLocation);
        }

        void SecurityContextAccessor_ActiveSessionChanged(object sender, EventArgs e)
        {
            // Unsubscribing before clearing stops the previous session's modules from driving the
            // status.
            foreach (var mod in _locationTrackingModules)
            {
                mod.ShouldTrackLocationChanged -= ModuleShouldTrackLocation_Changed;
            }

            _locationTrackingModules.Clear();

            var installedMods = _securityContextAccessor.GetAuthorizedModules();
            // A null module list from the accessor leaves the list empty, which turns tracking
            // off.
            _locationTrackingModules.AddRange(installedMods?.Where(mod => mod is IShouldTrackLocation)
                                                            .Select(mod => mod as IShouldTrackLocation)
                                                     ?? Enumerable.Empty<IShouldTrackLocation>());

            foreach (var mod in _locationTrackingModules)
            {
                mod.ShouldTrackLocationChanged += ModuleShouldTrackLocation_Changed;
            }

            RefreshStatus();
        }

        void ModuleShouldTrackLocation_Changed(bool shouldTrack)
        {
            RefreshStatus();
        }
    }
}
