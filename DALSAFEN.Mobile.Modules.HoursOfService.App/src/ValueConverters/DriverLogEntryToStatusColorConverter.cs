using System;
using System.Globalization;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// The colour of a status entry's duty status; other entries are grey.
    /// </summary>
    public class DriverLogEntryToStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IDriverLogEntry entry && entry.EventType == HosEventType.OperatorDutyStatusChange)
            {
                switch ((HosOperatorDutyStatus)entry.EventCode)
                {
                    case HosOperatorDutyStatus.Driving:
                        return Application.Current.GetResource<Color>("IS_Green", Color.Green);
                    case HosOperatorDutyStatus.OnDuty:
                        return Application.Current.GetResource<Color>("IS_Gold", Color.Orange);
                    case HosOperatorDutyStatus.SleeperBerth:
                        return Application.Current.GetResource<Color>("IS_Blue", Color.Blue);
                }
            }

            return Application.Current.GetResource<Color>("IS_Gray60", Color.Gray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
