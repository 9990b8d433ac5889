/*
 * Drives a remaining-distance gauge: whenever RemainingDistance or MaxDistance changes, the shared
 * static Update recomputes the PercentRemaining, RemainingText and MaxText values it inherits from
 * RemainingIndicatorView. Title has no change callback, and ControlColor is a plain property that
 * only raises change notification. Update skips all recalculation until MaxDistance is positive,
 * so the order in which the two values arrive does not matter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class DistanceRemainingIndicatorControl : RemainingIndicatorView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title),
                                                                                        typeof(string),
                                                                                        typeof(DistanceRemainingIndicatorControl));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Null means no distance is known; the gauge then shows zero percent once a maximum is
        /// set.
        /// </summary>
        public static readonly BindableProperty RemainingDistanceProperty = BindableProperty.Create(nameof(RemainingDistance),
                                                                                                  typeof(double?),
                                                                                                  typeof(DistanceRemainingIndicatorControl),
                                                                                                  null,
                                                                                                  defaultBindingMode: BindingMode.OneWay,
                                                                                                  propertyChanged: (sender, oldValue, newValue) =>
                                                                                                      {
                                                                                                          Update(sender);
                                                                                                      });

        public double? RemainingDistance
        {
            get { return (double?)GetValue(RemainingDistanceProperty); }
            set { SetValue(RemainingDistanceProperty, value); }
        }

        /// <summary>
        /// Defaults to 0.0, which keeps Update from changing anything until a positive maximum is
        /// bound.
        /// </summary>
        public static readonly BindableProperty MaxDistanceProperty = BindableProperty.Create(nameof(MaxDistance),
                                                                                              typeof(double),
                                                                                              typeof(DistanceRemainingIndicatorControl),
                                                                                              0.0,
                                                                                              defaultBindingMode: BindingMode.OneWay,
                                                                                              propertyChanged: (sender, oldValue, newValue) =>
                                                                                                      {
                                                                                                          Update(sender);
                                                                                                      });

        public double MaxDistance
        {
            get { return (double)GetValue(MaxDistanceProperty); }
            set { SetValue(MaxDistanceProperty, value); }
        }

        private Color _controlColor;
        /// <summary>
        /// Stored in a field rather than a bindable property, so it raises change notification
        /// without going through SetValue.
        /// </summary>
        public Color ControlColor
        {
            get { return _controlColor; }
            set
            {
                _controlColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null distance compares as false, so an unknown distance never counts as exceeded; only
        /// a negative remainder does.
        /// </summary>
        public bool IsExceeded
        {
            get
            {
                return RemainingDistance < 0.0;
            }
        }

        /// <summary>
        /// When MaxDistance is zero or negative, nothing is updated, so values from the last valid
        /// state remain.
        /// </summary>
        private static void Update(BindableObject bindable)
        {
            if (bindable is DistanceRemainingIndicatorControl control &&
                control.MaxDistance > 0.0)
            {
                if (control.MaxDistance > 0.0 && control.RemainingDistance != null)
                {
                    // For example, 150 remaining of 600 gives 0.25; a negative remainder such as
                    // -30 gives -0.05.
                    control.PercentRemaining = control.RemainingDistance / control.MaxDistance ?? 0.0;
                }
                else
                {
                    control.PercentRemaining = 0.0;
                }

                // A null distance gives empty text, since a nullable's ToString returns an empty
                // string when it has no value.
                control.RemainingText = control.RemainingDistance.ToString();
                // With MaxDistance 600, this is the localized prefix, then "600", then the
                // localized suffix.
                control.MaxText = $"{Strings.DistanceRemainingIndicator_MaxDistance_Prefix}{control.MaxDistance}{Strings.DistanceRemainingIndicator_MaxDistance_Suffix}";
            }
        }
    }
}
