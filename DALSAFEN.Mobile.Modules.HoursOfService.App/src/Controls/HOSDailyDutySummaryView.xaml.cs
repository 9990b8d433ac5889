/*
 * A StackLayout control that holds a week of DailyShiftTimeRecord items and a selected date as
 * bindable properties, exposes them as CLR properties, and sets the selected date when a bound tap
 * gesture fires.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOSDailyDutySummaryView : StackLayout
    {
        /// <summary>
        /// The backing store for WeekSummary; the getter casts it back to IEnumerable of
        /// DailyShiftTimeRecord, and it binds one way by default.
        /// </summary>
        public static readonly BindableProperty WeekSummaryProperty = BindableProperty.Create(nameof(WeekSummary), typeof(IEnumerable<DailyShiftTimeRecord>), typeof(HOSDailyDutySummaryView), null, BindingMode.OneWay, null, null, null, null);

        public static readonly BindableProperty CurrentDateProperty = BindableProperty.Create(nameof(CurrentDate), typeof(DateTime), typeof(HOSDailyDutySummaryView), null, BindingMode.OneWay, null, null, null, null);
		public IEnumerable<DailyShiftTimeRecord> WeekSummary { 
            get { return (IEnumerable<DailyShiftTimeRecord>)GetValue(WeekSummaryProperty); }
            set { SetValue(WeekSummaryProperty, value); }
        }

        public DateTime CurrentDate
        {
            get { return (DateTime)GetValue(CurrentDateProperty); }
            set { SetValue(CurrentDateProperty, value); }
        }

		public HOSDailyDutySummaryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On every size allocation, including resizes, the scroll view jumps without animation to
        /// a horizontal offset equal to this control's width.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            await DailyDutyScrollView.ScrollToAsync(this.Width, 0, false);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The tap's CommandParameter must be a boxed DateTime; any other value or null makes
            // this cast throw.
            var selectedDate = (DateTime)((TappedEventArgs)e).Parameter;
            CurrentDate = selectedDate;
        }
    }
}
