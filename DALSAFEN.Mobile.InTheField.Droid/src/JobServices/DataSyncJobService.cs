/*
 * Runs as the job service that the periodic job wakes. Each run first refreshes the location
 * tracking service state. Then, if a coordinator was supplied through Init, it performs one data
 * sync pass before telling the platform the job is done. Until Init receives a coordinator, runs
 * only refresh location tracking.
 */
using System.Threading.Tasks;
using Android.App.Job;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Droid.JobServices
{
    [Android.App.Service(Name = "com.calravan.inthefield.BackgroundJobService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class DataSyncJobService : JobService
    {
        /// <summary>
        /// Static so a coordinator set once at startup is seen by whichever service instance the
        /// platform creates.
        /// </summary>
        private static IDataSyncCoordinator _dataSyncCoordinator;

        public static void Init(IDataSyncCoordinator dataSyncCoordinator)
        {
            // A null argument leaves any earlier coordinator in place.
            if (dataSyncCoordinator != null)
            {
                _dataSyncCoordinator = dataSyncCoordinator;
            }
        }

        public override bool OnStartJob(JobParameters jobParams)
        {
            Log.Info($"[{jobParams.JobId}] OnStartJob() called");


            // The work runs off the calling thread. Returning true below tells the platform the
            // job is still running until JobFinished is called.
            Task.Run(async () =>
            {
                LocationTrackingService.Update(this);
                // Awaited, so JobFinished is called only after the sync completes; passing true
                // requests a reschedule.
                try
                {
                    if (_dataSyncCoordinator != null)
                    {
                        await _dataSyncCoordinator.RunOnceAsync();
                    }
                }
                finally
                {
                    JobFinished(jobParams, true);
                }
                
            });

            Log.Info($"[{jobParams.JobId}] OnStartJob() returning");
            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            Log.Info($"[{jobParams.JobId}] OnStopJob() called");
            // Returning true asks the platform to reschedule the job when it is stopped before
            // finishing.
            return true;
        }
    }
}
