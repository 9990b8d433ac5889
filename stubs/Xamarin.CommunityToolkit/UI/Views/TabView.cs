// Stand-in for Xamarin.CommunityToolkit.UI.Views.TabView (Xamarin.CommunityToolkit package): a strip of tabs made from
// TabItemsSource with TabViewItemDataTemplate (each tab's BindingContext is its item), above or below the content of the
// selected item made with TabContentDataTemplate. Tapping a tab sets SelectedIndex (two-way); when the selected item is
// removed from the end, the last remaining one is selected.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class TabView : ContentView
    {
        public static readonly BindableProperty TabItemsSourceProperty =
            BindableProperty.Create(nameof(TabItemsSource), typeof(IEnumerable), typeof(TabView), null, propertyChanged: OnTabItemsSourceChanged);

        public static readonly BindableProperty TabViewItemDataTemplateProperty =
            BindableProperty.Create(nameof(TabViewItemDataTemplate), typeof(DataTemplate), typeof(TabView), null, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty TabContentDataTemplateProperty =
            BindableProperty.Create(nameof(TabContentDataTemplate), typeof(DataTemplate), typeof(TabView), null, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), -1, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);

        public static readonly BindableProperty TabStripPlacementProperty =
            BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty TabStripHeightProperty =
            BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), 48d, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty TabContentHeightProperty =
            BindableProperty.Create(nameof(TabContentHeight), typeof(double), typeof(TabView), -1d, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty TabIndicatorHeightProperty =
            BindableProperty.Create(nameof(TabIndicatorHeight), typeof(double), typeof(TabView), 3d);

        public static readonly BindableProperty TabStripBackgroundColorProperty =
            BindableProperty.Create(nameof(TabStripBackgroundColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty IsSwipeEnabledProperty =
            BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(TabView), true);

        public static readonly BindableProperty IsTabTransitionEnabledProperty =
            BindableProperty.Create(nameof(IsTabTransitionEnabled), typeof(bool), typeof(TabView), true);

        private readonly Grid _tabStrip = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
        private readonly ContentView _tabContent = new ContentView();
        private List<object> _items = new List<object>();

        public TabView()
        {
            Content = new Grid { RowSpacing = 0 };
            Rebuild();
        }

        public IEnumerable TabItemsSource
        {
            get => (IEnumerable)GetValue(TabItemsSourceProperty);
            set => SetValue(TabItemsSourceProperty, value);
        }

        public DataTemplate TabViewItemDataTemplate
        {
            get => (DataTemplate)GetValue(TabViewItemDataTemplateProperty);
            set => SetValue(TabViewItemDataTemplateProperty, value);
        }

        public DataTemplate TabContentDataTemplate
        {
            get => (DataTemplate)GetValue(TabContentDataTemplateProperty);
            set => SetValue(TabContentDataTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public TabStripPlacement TabStripPlacement
        {
            get => (TabStripPlacement)GetValue(TabStripPlacementProperty);
            set => SetValue(TabStripPlacementProperty, value);
        }

        public double TabStripHeight
        {
            get => (double)GetValue(TabStripHeightProperty);
            set => SetValue(TabStripHeightProperty, value);
        }

        public double TabContentHeight
        {
            get => (double)GetValue(TabContentHeightProperty);
            set => SetValue(TabContentHeightProperty, value);
        }

        public double TabIndicatorHeight
        {
            get => (double)GetValue(TabIndicatorHeightProperty);
            set => SetValue(TabIndicatorHeightProperty, value);
        }

        public Color TabStripBackgroundColor
        {
            get => (Color)GetValue(TabStripBackgroundColorProperty);
            set => SetValue(TabStripBackgroundColorProperty, value);
        }

        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }

        public bool IsTabTransitionEnabled
        {
            get => (bool)GetValue(IsTabTransitionEnabledProperty);
            set => SetValue(IsTabTransitionEnabledProperty, value);
        }

        private static void OnTabItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (TabView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= tabView.OnTabItemsCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += tabView.OnTabItemsCollectionChanged;
            tabView.Rebuild();
        }

        private void OnTabItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue) => ((TabView)bindable).Rebuild();

        private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue) => ((TabView)bindable).ShowSelectedContent();

        private void Rebuild()
        {
            _items = TabItemsSource?.Cast<object>().ToList() ?? new List<object>();

            _tabStrip.Children.Clear();
            _tabStrip.ColumnDefinitions.Clear();
            _tabStrip.HeightRequest = TabStripHeight;
            _tabStrip.BackgroundColor = TabStripBackgroundColor;
            for (var i = 0; i < _items.Count; i++)
            {
                var index = i;
                var tab = TabViewItemDataTemplate?.CreateContent() as View ?? new Label { Text = _items[i]?.ToString() };
                tab.BindingContext = _items[i];
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SelectedIndex = index;
                tab.GestureRecognizers.Add(tap);

                _tabStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _tabStrip.Children.Add(tab, i, 0);
            }

            _tabContent.HeightRequest = TabContentHeight;
            var layout = (Grid)Content;
            layout.Children.Clear();
            layout.RowDefinitions.Clear();
            var stripOnTop = TabStripPlacement == TabStripPlacement.Top;
            layout.RowDefinitions.Add(new RowDefinition { Height = stripOnTop ? GridLength.Auto : GridLength.Star });
            layout.RowDefinitions.Add(new RowDefinition { Height = stripOnTop ? GridLength.Star : GridLength.Auto });
            layout.Children.Add(_tabStrip, 0, stripOnTop ? 0 : 1);
            layout.Children.Add(_tabContent, 0, stripOnTop ? 1 : 0);

            if (SelectedIndex >= _items.Count && _items.Count > 0)
                SelectedIndex = _items.Count - 1;
            ShowSelectedContent();
        }

        private void ShowSelectedContent()
        {
            var index = SelectedIndex;
            if (index < 0 || index >= _items.Count)
            {
                _tabContent.Content = null;
                return;
            }

            var content = TabContentDataTemplate?.CreateContent() as View;
            if (content != null)
                content.BindingContext = _items[index];
            _tabContent.Content = content;
        }
    }
}
