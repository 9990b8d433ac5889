/*
 * Wraps the Android JobScheduler. It registers a periodic job that needs a network connection for
 * a given service component, and cancels it later by id. Callers keep the returned JobInfo because
 * CancelJob needs it to know which id to cancel.
 */
using System;
using Android.App.Job;
using Android.Content;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Droid.JobServices
{
    internal class AndroidJobScheduler
    {
        private readonly JobScheduler _jobScheduler;

        /// <summary>
        /// Shared by every instance and incremented before use, so the first job gets id 1, the
        /// next id 2, and so on for the life of the process.
        /// </summary>
        private static int _backgroundJobId;

        public AndroidJobScheduler(JobScheduler jobScheduler)
        {
            _jobScheduler = jobScheduler;
        }

        internal JobInfo ScheduleJobForComponent(ComponentName component)
        {
            // Requests a run every minute with a 10-second flex window, and failed runs back off
            // linearly from one minute. The platform may raise a period below
            // JobInfo.MinPeriodMillis, which is the value the success log prints.
            var jobBuilder = new JobInfo.Builder(++_backgroundJobId, component)
                .SetPeriodic((long)TimeSpan.FromMinutes(1).TotalMilliseconds, (long)TimeSpan.FromSeconds(10).TotalMilliseconds)
                .SetBackoffCriteria((long)TimeSpan.FromMinutes(1).TotalMilliseconds, BackoffPolicy.Linear)
                .SetRequiredNetworkType(NetworkType.Any);

            var jobInfo = jobBuilder.Build();
            var result = _jobScheduler.Schedule(jobInfo);

            if (result == JobScheduler.ResultSuccess)
            {
                Log.Info($"Job [{jobInfo.Id}] scheduled successfully [{JobInfo.MinPeriodMillis}]");
            }
            else
            {
                Log.Info("Job could not be scheduled");
            }

            // Returned whether or not Schedule succeeded; only the log records the outcome.
            return jobInfo;
        }

        internal void CancelJob(JobInfo jobInfo, string message = null)
        {
            // A null JobInfo does nothing, so cancelling before anything was scheduled is allowed.
            if (jobInfo == null)
            {
                return;
            }

            _jobScheduler.Cancel(jobInfo.Id);
            Log.Info($"Job [{jobInfo.Id}] cancelled - {message}");
        }
    }
}
