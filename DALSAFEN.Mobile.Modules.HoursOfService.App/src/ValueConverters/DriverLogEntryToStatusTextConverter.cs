using System;
using System.Globalization;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// The short duty status of a status entry (OFF, SB, D, ON), as the graph labels it; other
    /// entries show nothing.
    /// </summary>
    public class DriverLogEntryToStatusTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IDriverLogEntry entry && entry.EventType == HosEventType.OperatorDutyStatusChange)
            {
                switch ((HosOperatorDutyStatus)entry.EventCode)
                {
                    case HosOperatorDutyStatus.OffDuty:
                        return Strings.GraphView_Label_OffDuty;
                    case HosOperatorDutyStatus.SleeperBerth:
                        return Strings.GraphView_Label_SleeperBerth;
                    case HosOperatorDutyStatus.Driving:
                        return Strings.GraphView_Label_Driving;
                    case HosOperatorDutyStatus.OnDuty:
                        return Strings.GraphView_Label_OnDuty;
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
