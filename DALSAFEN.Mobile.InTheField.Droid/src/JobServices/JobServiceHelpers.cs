/*
 * Builds the ComponentName that identifies a JobService subclass to the Android job scheduler, as
 * needed when building a JobInfo for it.
 */
using Android.Content;
using Android.App.Job;

namespace DALSAFEN.Mobile.InTheField.Droid.JobServices
{
    internal static class JobServiceHelpers
    {
        public static ComponentName GetComponentNameForJobService<TJobService>(this Context context)
            where TJobService : JobService, new()
        {
            var jobType = Java.Lang.Class.FromType(typeof(TJobService));
            var jobComponentName = new ComponentName(context, jobType);
            return jobComponentName;
        }
    }
}
