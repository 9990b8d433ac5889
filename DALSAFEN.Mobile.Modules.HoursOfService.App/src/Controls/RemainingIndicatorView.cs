using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    /// <summary>
    /// Base of the remaining time and distance indicators: a title, a bar filled to the share
    /// still remaining, the remaining amount and the limit it is taken from. Derived controls set
    /// PercentRemaining, RemainingText and MaxText.
    /// </summary>
    public class RemainingIndicatorView : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(RemainingIndicatorView));

        public static readonly BindableProperty PercentRemainingProperty =
            BindableProperty.Create(nameof(PercentRemaining), typeof(double), typeof(RemainingIndicatorView), 0.0);

        public static readonly BindableProperty RemainingTextProperty =
            BindableProperty.Create(nameof(RemainingText), typeof(string), typeof(RemainingIndicatorView), "-");

        public static readonly BindableProperty MaxTextProperty =
            BindableProperty.Create(nameof(MaxText), typeof(string), typeof(RemainingIndicatorView));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public double PercentRemaining
        {
            get => (double)GetValue(PercentRemainingProperty);
            set => SetValue(PercentRemainingProperty, value);
        }

        public string RemainingText
        {
            get => (string)GetValue(RemainingTextProperty);
            set => SetValue(RemainingTextProperty, value);
        }

        public string MaxText
        {
            get => (string)GetValue(MaxTextProperty);
            set => SetValue(MaxTextProperty, value);
        }

        public RemainingIndicatorView()
        {
            var titleLabel = new Label
            {
                FontFamily = "Roboto",
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase,
                HorizontalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            var bar = new ProgressBar { HeightRequest = 8 };
            bar.SetBinding(ProgressBar.ProgressProperty, new Binding(nameof(PercentRemaining), source: this));

            var remainingLabel = new Label
            {
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            remainingLabel.SetBinding(Label.TextProperty, new Binding(nameof(RemainingText), source: this));

            var maxLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            maxLabel.SetBinding(Label.TextProperty, new Binding(nameof(MaxText), source: this));

            Content = new StackLayout
            {
                Spacing = 2,
                Padding = new Thickness(5),
                Children = { titleLabel, remainingLabel, bar, maxLabel }
            };
        }
    }
}
