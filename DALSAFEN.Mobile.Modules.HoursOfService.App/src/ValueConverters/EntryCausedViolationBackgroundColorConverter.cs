/*
 * Highlights a driver log entry when a violation falls within its duty status period. Only duty
 * status change entries are checked, and only when the parameter is a bindable element whose
 * context is a history tab view model that has violations; everything else is transparent.
 */
using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    internal class EntryCausedViolationBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IDriverLogEntry driverLogEntry
                && ((IStatusEvent)driverLogEntry)?.EventType == HosEventType.OperatorDutyStatusChange
                && parameter is BindableObject bindableObject
                && bindableObject.BindingContext is BaseHistoryTabViewModel baseHistoryTabViewModel
                && baseHistoryTabViewModel?.Violations?.Any() == true)
            {
                // This is the next entry chronologically, so the DriverLogEntryDisplay.EventOccurredOn will be GREATER THAN the StatusEvents EventOccurredOn property
                var statusEvent = (IStatusEvent)driverLogEntry;
                // The first later duty status change in Entries closes the period that started at
                // this entry.
                var nextEntry = baseHistoryTabViewModel.Entries.FirstOrDefault(entry => entry != null && entry.EventType == HosEventType.OperatorDutyStatusChange && entry.EventOccurredOn > statusEvent.EventOccurredOn);
                // For example, with this entry at 08:00 and the next at 10:00, a violation at
                // 09:30 highlights it, but one at 10:00 belongs to the next entry; with no next
                // entry, any violation from 08:00 on counts.
                if (baseHistoryTabViewModel.Violations?.Any(v => v.Timestamp >= statusEvent.EventOccurredOn && (nextEntry == null || (nextEntry?.EventOccurredOn > v.Timestamp))) == true)
                {
                    // Looks up the app's violation highlight color, with LightPink passed as the
                    // default.
                    return Application.Current.GetResource("HOS_Violation_Highlight_Color", Color.LightPink);
                }
            }
            // Non-matching values, entries outside the period and empty violation lists all land
            // here.
            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotImplementedException();
        }
    }
}
