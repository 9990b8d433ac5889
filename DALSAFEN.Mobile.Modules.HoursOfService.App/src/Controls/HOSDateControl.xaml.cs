/*
 * A date-stepping view holds a two-way bindable CurrentDate. The user can move it one day back or
 * forward, or open a date picker, within a window from MinDate to today. MinDate comes from the
 * week length of the static RulesService's current rule set. Each change of CurrentDate
 * re-announces the bounds and the availability flags so bound views refresh.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOSDateControl : ContentView
    {
        #region Statics

        public static readonly BindableProperty CurrentDateProperty = BindableProperty.Create(
            "CurrentDate",
            typeof(DateTime),
			typeof(HOSDateControl),
			DateTime.Today,
			BindingMode.TwoWay,
			propertyChanged: CurrentDateChanged);

		public static IHosRulesService RulesService { get; set; }

		#endregion

		#region Properties

		public DateTime CurrentDate 
		{ 
			get => (DateTime) GetValue(CurrentDateProperty);
			set => SetValue(CurrentDateProperty, value);
		}
        /// <summary>
        /// Computed from the clock on every read, so it moves forward at midnight without being
        /// stored.
        /// </summary>
        public DateTime MaxDate { get => DateTime.Now.Date; }
		public DateTime MinDate 
		{ 
			get
			{
				DateTime now = DateTime.Now;
				now = now.Date;
				// With WeekDurationDays 8 this steps back 7 days, giving an 8-day window including
				// today; if the service or rule set is null the offset becomes 0 and MinDate is
				// today.
				return now.AddDays(-(RulesService?.GetCurrentRuleSet()?.WeekDurationDays - 1) ?? 0);
			}
		}

		public bool IsPreviousDateAvailable { get => CurrentDate.Date > MinDate; }
		public bool IsNextDateAvailable { get => CurrentDate.Date < MaxDate; }

		#endregion

		#region Construction

		public HOSDateControl()
        {
            InitializeComponent();
        }

        #endregion

		#region Overrides

		protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any new binding context resets the date to today. MinDate is re-announced because it
            // is only computed on read.
            CurrentDate = DateTime.Today;
            OnPropertyChanged("MinDate");

        }

        #endregion

        #region Events / Callbacks

        void NextDate(object sender, EventArgs e)
		{
			// This guard stops forward stepping at today; PreviousDate's guard stops backward
			// stepping at MinDate.
			if (IsNextDateAvailable)
				CurrentDate = CurrentDate.Date.AddDays(1);
		}

        void PreviousDate(object sender, EventArgs e)
		{
			if (IsPreviousDateAvailable)
				CurrentDate = CurrentDate.Date.AddDays(-1);
		}

		void ChooseDate(object sender, EventArgs e)
		{
			datePicker.Focus();
		}

        static void CurrentDateChanged(object sender, object oldValue, object newValue)
        {
            HOSDateControl control = sender as HOSDateControl;

            if (control != null)
            {
                // The notifications are queued on the main thread so bound controls update there.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    control.OnPropertyChanged("IsPreviousDateAvailable");
                    control.OnPropertyChanged("IsNextDateAvailable");
                    control.OnPropertyChanged("MinDate");
                    control.OnPropertyChanged("MaxDate");
                });
            }
        }

        #endregion
    }
}
