using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    /// <summary>
    /// Picks warning or violation colours; a list counts as a warning only if every item is a
    /// warning.
    /// </summary>
    public class ViolationWarningColorConverter : IValueConverter
    {
        /// <summary>
        /// Cached once per process, so later changes to the resources are not picked up.
        /// </summary>
        static Color WarningBackgroundColor { get; set; }

        /// <summary>
        /// Transparent marks the cache as unfilled; GetColors relies on this starting value.
        /// </summary>
        static Color WarningTextColor { get; set; } = Color.Transparent;

        static Color ViolationTextColor { get; set; }

        static Color ViolationBackgroundColor { get; set; }

        /// <summary>
        /// Converter to determine the warning or violation color for different assets.
        /// You can also pass the parameter "Background" to get the color for the background.  By default it will show the text color.
        /// </summary>
        /// <returns>The warning or violation color.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param> Pass "Background" to get the background color
        /// <param name="culture">Culture.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            GetColors();
            var isText = true;
            var isWarning = false;
            if (parameter?.ToString() == "Background")
                isText = false;
            // An empty list gives true from All and so shows warning colours.
            if (value is IEnumerable<ViolationMessage> violations)
                isWarning = violations.All(item => item.IsWarning);
            else if (value is ViolationMessage vm)
                isWarning = vm.IsWarning;
            // Values that are neither a violation nor a list fall through to violation colours.
            if (isWarning)
            {
                if (isText)
                    return WarningTextColor;
                else
                    return WarningBackgroundColor;
            }
            else
            {
                if (isText)
                    return ViolationTextColor;
                else
                    return ViolationBackgroundColor;
            }
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            return null;
        }

        void GetColors()
        {
            // If the text resource itself resolves to Transparent the lookups run on every call,
            // with the same result.
            if (WarningTextColor == Color.Transparent)
            {
                WarningBackgroundColor = Application.Current.GetResource<Color>("IS_Yellow", Color.Yellow);
                WarningTextColor = Application.Current.GetResource<Color>("IS_OffBlack", Color.Black);
                ViolationBackgroundColor =
                    Application.Current.GetResource<Color>("IS_LightRed", Color.Pink);
                ViolationTextColor = Application.Current.GetResource<Color>("IS_DarkRed", Color.Red);
            }
        }
    }
}
