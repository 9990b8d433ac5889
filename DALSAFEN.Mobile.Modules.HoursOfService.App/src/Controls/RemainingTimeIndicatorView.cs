/*
 * Drives a remaining-time gauge from two bindable properties. Setting Timer computes the fraction
 * left, an hours:minutes text and an "of N hours" text from a Countdown. Setting DisabledTimer to
 * true blanks the gauge to zero and a dash. A Countdown assigned while DisabledTimer is true is
 * ignored, and turning DisabledTimer back off recomputes nothing until Timer changes again.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    public class RemainingTimeIndicatorView : RemainingIndicatorView
    {
        public Countdown Timer
        {
            get { return (Countdown)GetValue(TimerProperty); }
            set { SetValue(TimerProperty, value); }
        }

        public bool DisabledTimer
        {
            get { return (bool)GetValue(DisabledTimerProperty); }
            set { SetValue(DisabledTimerProperty, value); }
        }

        public static readonly BindableProperty TimerProperty =
            BindableProperty.Create(
                propertyName: nameof(Timer),
                returnType: typeof(Countdown),
                declaringType: typeof(RemainingTimeIndicatorView),
                propertyChanged: TimerChanged
            );

        private static void TimerChanged(BindableObject source, object oldValue, object newValue)
        {
            Log.Verbose($"TimerChanged fired for RemainingTimeIndicatorView - {RemainingIndicatorView.TitleProperty}");

            var myInfoView = source as RemainingTimeIndicatorView;
            if (myInfoView != null)
            {
                var countdown = newValue as Countdown;

                // A null Countdown leaves the previous percentage and texts unchanged.
                if (countdown != null && !myInfoView.DisabledTimer)
                {
                    // The fraction is 0 when either duration is zero or negative; for example, 2
                    // hours left of 11 gives about 0.18.
                    myInfoView.PercentRemaining = countdown != null && countdown.RemainingTime.TotalSeconds > 0 && countdown != null && countdown.MaxTime.TotalSeconds > 0 ? countdown.RemainingTime.TotalSeconds / countdown.MaxTime.TotalSeconds : 0;

                    // Hours are whole hours, truncated, and minutes come from the minute
                    // component, so 90 minutes left shows 1:30. Negative remaining time clamps
                    // both values to show 0:00.
                    double hours = Math.Floor(Math.Max(0, countdown.RemainingTime.TotalHours));
                    int minutes = Math.Max(0, countdown.RemainingTime.Minutes);
                    myInfoView.RemainingText = $"{string.Format("{0:0}:{1:00}", hours, minutes)}";
                    // Max hours are floored, so 11.5 hours shows 11 between the localized prefix
                    // and suffix.
                    myInfoView.MaxText = $"{Strings.TimeIndicator_of}{string.Format("{0:0}", Math.Floor(countdown.MaxTime.TotalHours))}{Strings.TimeIndicator_hours}";
                }
            }
        }

        public static readonly BindableProperty DisabledTimerProperty =
            BindableProperty.Create(
                propertyName: nameof(DisabledTimer),
                returnType: typeof(bool),
                declaringType: typeof(RemainingTimeIndicatorView),
                propertyChanged: DisabledTimerChanged
            );

        private static void DisabledTimerChanged(BindableObject source, object oldValue, object newValue)
        {
            Log.Verbose($"DisabledTimerChanged fired for RemainingTimeIndicatorView - {RemainingIndicatorView.TitleProperty}");

            var myInfoView = source as RemainingTimeIndicatorView;
            // Only a true value acts here, and MaxText keeps whatever value it last had.
            if (myInfoView != null && newValue is bool && ((bool)newValue))
            {
                myInfoView.PercentRemaining = 0;
                myInfoView.RemainingText = "-";
            }
        }
    }
}
