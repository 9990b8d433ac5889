/*
 * Classifies a new location fix as stopped, transitioning to moving, or moving by comparing it
 * with fixes kept from the last few minutes. InferMovementState filters the shared history under a
 * lock and measures the distance from the history's average position to the new fix. It then tests
 * that distance against the recorded accuracies, or falls back to a speed-and-accuracy test when
 * no usable history exists. The history is then replaced by the recent fixes plus the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
    internal class InferMovementStateService : IInferMovementStateService
    {
        public MovingState InferMovementState(ILocation mostRecent)
        {
            if (mostRecent == null)
            {
                return MovingState.Stopped;
            }

            List<ILocation> recent;
            lock (history)
            {
                // Keeps fixes less than recentMinutes older than the new one; fixes timestamped
                // after it give a negative difference and are kept too.
                recent = history.Where(item => (mostRecent.Timestamp - item.Timestamp).TotalMinutes < recentMinutes).ToList();
                if (recent.Count == 0) {
                    // Seeds the history so the next call has earlier fixes to compare against.
                    history.Add(mostRecent);
                    return InferMovementStateWithoutHistory(mostRecent);
                }
            }
            recent.Sort((a, b) => a.Timestamp.CompareTo(b.Timestamp));
            double avgLat = recent.Average(item => item.Latitude);
            double avgLng = recent.Average(item => item.Longitude);
            var recentAccurate = recent.Where(item => item.Accuracy != null);
            double threshold = inaccurate,
                   distance = GetDistanceInFeet(avgLat, avgLng, mostRecent);
            System.Diagnostics.Debug.WriteLine($"Threshold is {threshold} and Distance is {distance}");
            MovingState state;
            if (recentAccurate.Any())
            {
                threshold = recentAccurate.Average(item => item.Accuracy.Value);
                // The fix counts as stopped when it lies within the average accuracy of the recent
                // fixes or within its own accuracy; a null accuracy on the new fix makes the
                // second test false.
                if (distance < threshold || distance < mostRecent.Accuracy)
                {
                    state = MovingState.Stopped;
                }
                else
                {
                    // After sorting, Last is the newest earlier fix, so the first move out of a
                    // stop is reported as transitioning.
                    if (recent.Last().Moving == MovingState.Stopped)
                    {
                        state = MovingState.TransitioningToMoving;
                    }
                    else
                    {
                        state = MovingState.Moving;
                    }
                }
            }
            else
            {
                state = InferMovementStateWithoutHistory(mostRecent);
            }
            if (mostRecent is IEditableMovingState editable)
            {
                editable.Moving = state;
            }
            recent.Add(mostRecent);
            lock (history)
            {
                // Replacing rather than appending drops fixes outside the time window and keeps
                // the history bounded.
                history.Clear();
                history.AddRange(recent);
            }
            return state;
        }

        public MovingState InferMovementStateWithoutHistory(ILocation mostRecent)
        {
            MovingState state = MovingState.Stopped;
            // A missing accuracy compares false here and leaves the state Stopped.
            if (mostRecent.Speed > verySlow && mostRecent.Accuracy < inaccurate)
            {
                state = MovingState.Moving;
            }
            if (mostRecent is IEditableMovingState editable)
            {
                editable.Moving = state;
            }
            return state;
        }

        public virtual double GetDistanceInFeet(double aLatitude, double aLongitude, ILocation b)
        {
            var earthRadiusFeet = 20902000d; // mean radius of the Earth in feet
            double lat1 = DegreesToRadians(aLatitude);
            double lng1 = DegreesToRadians(aLongitude);
            double lat2 = DegreesToRadians(b.Latitude);
            double deltaLongitude = DegreesToRadians(b.Longitude) - lng1;
            // Haversine formula: a 0.001 degree latitude difference at equal longitude gives about
            // 20902000 × 0.0000174533 ≈ 365 feet.
            double a_component = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + (Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(deltaLongitude / 2),2));
            return earthRadiusFeet * (2 * Math.Atan2(Math.Sqrt(a_component), Math.Sqrt(1 - a_component)));
        }

        private List<ILocation> history = new List<ILocation>();
        double recentMinutes = 5;
        double verySlow = 5;
        double inaccurate = 300;

        public static double DegreesToRadians(double angle) => (angle * Math.PI) / 180;
    }
}
