// Stand-in for Plugin.Segmented.Control.SegmentedControl (Plugin.Segmented.Control package): a row of segments (Children)
// of which one is selected (SelectedSegment, two-way); choosing a segment runs SegmentSelectedCommand. The options share the
// control's BindingContext. Each segment is drawn as a tappable label (tapping it selects it), so a screen that lists labels
// and taps shows and works the control.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Plugin.Segmented.Control
{
    public class SegmentedControl : ContentView
    {
        public static readonly BindableProperty SelectedSegmentProperty =
            BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0, BindingMode.TwoWay, propertyChanged: OnSelectedSegmentChanged);

        public static readonly BindableProperty SegmentSelectedCommandProperty =
            BindableProperty.Create(nameof(SegmentSelectedCommand), typeof(ICommand), typeof(SegmentedControl));

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Blue);

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.White);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SegmentedControl), Color.Black);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SegmentedControl), 14d);

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SegmentedControl));

        private readonly Grid _segments = new Grid { ColumnSpacing = 0 };

        public SegmentedControl()
        {
            Children.CollectionChanged += OnChildrenChanged;
            Content = _segments;
        }

        public ObservableCollection<SegmentedControlOption> Children { get; } = new ObservableCollection<SegmentedControlOption>();

        public int SelectedSegment
        {
            get => (int)GetValue(SelectedSegmentProperty);
            set => SetValue(SelectedSegmentProperty, value);
        }

        public ICommand SegmentSelectedCommand
        {
            get => (ICommand)GetValue(SegmentSelectedCommandProperty);
            set => SetValue(SegmentSelectedCommandProperty, value);
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        public Color SelectedTextColor
        {
            get => (Color)GetValue(SelectedTextColorProperty);
            set => SetValue(SelectedTextColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var option in Children)
                SetInheritedBindingContext(option, BindingContext);
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _segments.Children.Clear();
            _segments.ColumnDefinitions.Clear();
            for (var i = 0; i < Children.Count; i++)
            {
                var index = i;
                var option = Children[i];
                option.Parent = this;
                SetInheritedBindingContext(option, BindingContext);

                var segment = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                segment.SetBinding(Label.TextProperty, new Binding(nameof(SegmentedControlOption.Text), source: option));
                segment.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
                segment.SetBinding(Label.FontFamilyProperty, new Binding(nameof(FontFamily), source: this));
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, args) => SelectedSegment = index;
                segment.GestureRecognizers.Add(tap);

                _segments.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _segments.Children.Add(segment, i, 0);
            }
            UpdateSegmentColors();
        }

        private void UpdateSegmentColors()
        {
            for (var i = 0; i < _segments.Children.Count; i++)
            {
                var segment = (Label)_segments.Children[i];
                var selected = i == SelectedSegment;
                segment.TextColor = selected ? SelectedTextColor : TextColor;
                segment.BackgroundColor = selected ? TintColor : Color.Transparent;
            }
        }

        private static void OnSelectedSegmentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SegmentedControl)bindable;
            control.UpdateSegmentColors();
            var command = control.SegmentSelectedCommand;
            if (command?.CanExecute(null) == true)
                command.Execute(null);
        }
    }
}
