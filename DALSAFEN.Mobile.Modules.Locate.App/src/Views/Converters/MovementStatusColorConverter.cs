using System;
using System.Globalization;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Locate.App.Views.Converters
{
    /// <summary>
    /// Colours a queued device status by its movement: moving green, starting amber, stopped grey,
    /// unknown transparent.
    /// </summary>
    public class MovementStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((value as ILocation)?.Moving)
            {
                case MovingState.Moving:
                    return Color.LightGreen;
                case MovingState.StartMoving:
                    return Color.Gold;
                case MovingState.StopMoving:
                    return Color.LightGray;
                default:
                    return Color.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
