// Stand-in for Android.App.Job (Mono.Android): the job scheduler runs each scheduled periodic job on a timer, creating
// the job's JobService and calling OnStartJob once per period.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App.Job
{
    public enum BackoffPolicy
    {
        Linear = 0,
        Exponential = 1
    }

    public enum NetworkType
    {
        None = 0,
        Any = 1,
        Unmetered = 2
    }

    public class JobInfo
    {
        /// <summary>The shortest period the system runs a periodic job at (Android's is 15 minutes).</summary>
        public static long MinPeriodMillis { get; set; } = 15 * 60 * 1000;

        public int Id { get; private set; }
        public long IntervalMillis { get; private set; }
        public long FlexMillis { get; private set; }
        public bool IsPeriodic { get; private set; }
        internal Type ServiceType { get; private set; }

        public class Builder
        {
            private readonly JobInfo _info = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                _info.Id = jobId;
                _info.ServiceType = jobService.Type;
            }

            public Builder SetPeriodic(long intervalMillis, long flexMillis)
            {
                _info.IsPeriodic = true;
                _info.IntervalMillis = intervalMillis;
                _info.FlexMillis = flexMillis;
                return this;
            }

            public Builder SetBackoffCriteria(long initialBackoffMillis, BackoffPolicy backoffPolicy) => this;

            public Builder SetRequiredNetworkType(NetworkType networkType) => this;

            public JobInfo Build() => _info;
        }
    }

    public class JobParameters
    {
        internal JobParameters(int jobId)
        {
            JobId = jobId;
        }

        public int JobId { get; }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule) { }

        public override IBinder OnBind(Intent intent) => null;
    }

    public class JobScheduler
    {
        public const int ResultFailure = 0;
        public const int ResultSuccess = 1;

        internal static JobScheduler Instance { get; } = new JobScheduler();

        /// <summary>
        /// Set by the device host to run periodic jobs at this period instead of the requested one (a developer
        /// option of this phone, so a test need not wait the system minimum).
        /// </summary>
        public static long? HostPeriodMillis { get; set; }

        private static int _startedJobs;

        /// <summary>How many times the scheduler has started a job (for the device host).</summary>
        public static int StartedJobs => _startedJobs;

        private readonly Dictionary<int, Timer> _timers = new Dictionary<int, Timer>();

        public int Schedule(JobInfo job)
        {
            if (job.ServiceType == null || !typeof(JobService).IsAssignableFrom(job.ServiceType))
                return ResultFailure;

            var period = HostPeriodMillis ?? Math.Max(job.IntervalMillis, JobInfo.MinPeriodMillis);
            lock (_timers)
            {
                if (_timers.TryGetValue(job.Id, out var old))
                    old.Dispose();
                _timers[job.Id] = new Timer(_ => Run(job), null, period, job.IsPeriodic ? period : Timeout.Infinite);
            }
            return ResultSuccess;
        }

        public void Cancel(int jobId)
        {
            lock (_timers)
            {
                if (_timers.TryGetValue(jobId, out var timer))
                {
                    timer.Dispose();
                    _timers.Remove(jobId);
                }
            }
        }

        /// <summary>The ids of the jobs scheduled now.</summary>
        public IList<int> AllPendingJobIds
        {
            get
            {
                lock (_timers)
                    return new List<int>(_timers.Keys);
            }
        }

        private static void Run(JobInfo job)
        {
            try
            {
                Interlocked.Increment(ref _startedJobs);
                var service = (JobService)Activator.CreateInstance(job.ServiceType);
                service.OnCreate();
                service.OnStartJob(new JobParameters(job.Id));
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("JobScheduler", ex.ToString());
            }
        }
    }
}
