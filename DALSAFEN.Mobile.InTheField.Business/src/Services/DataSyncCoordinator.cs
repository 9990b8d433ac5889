/*
 * Runs every module sync service in parallel on a one-shot timer that re-arms itself only after a
 * pass ends. Passes from the timer therefore never overlap, and the interval runs from the end of
 * one pass to the start of the next. `StartAsync` fires the first pass at once when a session is
 * valid, or waits for the session to change. `StopAsync` disarms the timer, and `RunOnceAsync` can
 * run a pass on demand. A single lock guards the running flag, the stopped flag and every timer
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Background;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
    class DataSyncCoordinator : IDataSyncCoordinator
    {
        /// <summary>
        /// Minus one millisecond is the timer's infinite value; using it as the period makes each
        /// arming fire only once.
        /// </summary>
        private readonly TimeSpan _timeoutInfinite = TimeSpan.FromMilliseconds(-1);

        private readonly Timer _syncTimer;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IEnumerable<IModuleDataSyncService> _moduleDataSyncServices;
        object _isRunningLock = new object();
        bool _isRunning;
        bool _isStopped;
        TimeSpan _interval;

        public bool IsRunning 
        {
            get
            {
                lock (_isRunningLock)
                {
                    return _isRunning;
                }
            }
            private set
            {
                lock (_isRunningLock)
                {
                    _isRunning = value;
                }
            }
        }

        public TimeSpan Interval 
        {
            get => _interval;
            // A new value takes effect the next time a pass re-arms the timer.
            set => _interval = value;
        }

        public DataSyncCoordinator(ISecurityContextAccessor securityContextAccessor,
            IEnumerable<IModuleDataSyncService> moduleDataSyncServices)
        {
            _interval = TimeSpan.FromMinutes(1);

            // This constructor leaves the timer unarmed, so nothing runs until `TriggerTimer`
            // calls `Change`.
            _syncTimer = new Timer(async (userState) => await PerformSyncAsync(userState));
            _securityContextAccessor = securityContextAccessor;
            _moduleDataSyncServices = moduleDataSyncServices;
        }

        public Task StartAsync()
        {
            if (_securityContextAccessor.IsValidSession())
            {
                TriggerTimer();
            }
            else
            {
                // The handler stays attached, so every later change to a valid session re-arms the
                // timer and clears the stopped flag.
                _securityContextAccessor.ActiveSessionChanged += (s, e) =>
                {
                    if (_securityContextAccessor.IsValidSession())
                    {
                        TriggerTimer();
                    }
                };
            }

            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            // Passing -1 for both due time and period disables the timer; a callback that is
            // already running does not reschedule it afterwards.
            lock (_isRunningLock)
            {
                _isStopped = true;
                _syncTimer.Change(-1, -1);
            }
            return Task.CompletedTask;
        }

        async Task PerformSyncAsync(object userState)
        {
            await PerformDataSyncOnceAsync();
            lock (_isRunningLock)
            {
                // The stopped flag is checked under the same lock that `StopAsync` takes, so a
                // stop during a pass keeps the timer from being re-armed.
                if (!_isStopped)
                    _syncTimer.Change(_interval, _timeoutInfinite);
            }
        }

        public Task RunOnceAsync()
        {
            Log.Info("In RunOnceAsync()");
            return PerformDataSyncOnceAsync();
        }

        void TriggerTimer()
        {
            Log.Info("=== Triggering Timer ===");
            lock (_isRunningLock)
            {
                _isStopped = false;
                // A due time of 0 and a period of -1 fire one pass immediately.
                _syncTimer.Change(0, -1);
            }
        }

        async Task PerformDataSyncOnceAsync()
        {
            // If a pass is already in progress, from the timer or from `RunOnceAsync`, this call
            // returns at once without waiting for it.
            if (IsRunning)
                return;

            try
            {
                IsRunning = true;
                Log.Debug($"Starting data sync");

                // All module syncs run concurrently; if any fails, the awaited exception is logged
                // below, and `finally` clears the flag so later passes can run.
                await Task.WhenAll(_moduleDataSyncServices.Select((sync) => sync.SyncDataAsync()));

                Log.Debug($"Completed data sync");
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                IsRunning = false;
            }
        }
    }
}
