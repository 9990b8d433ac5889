// Part of the device host: the phone's screen as text. Walks the visual tree of the page on top (dialog > popup >
// modal > page) and prints its title, texts and controls; every control the user can act on gets a number.
// Must run on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DALSAFEN.StubDevice
{
    /// <summary>One numbered thing on the screen and what acting on it does.</summary>
    public class ScreenItem
    {
        public int Number { get; set; }
        public string Text { get; set; }
        public Element Element { get; set; }
        public Action Tap { get; set; }
        public Action<string> Type { get; set; }
        public Action<string> Pick { get; set; }
    }

    public class ScreenSnapshot
    {
        public string Text { get; set; }
        public List<ScreenItem> Items { get; } = new List<ScreenItem>();
        public Page Page { get; set; }
        public bool Busy { get; set; }
    }

    public static class Screen
    {
        // Realized CollectionView rows, kept so a row keeps its view (and its state) between screens.
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> Rows = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public static Page TopPage()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
                return popup;
            var main = Application.Current?.MainPage;
            if (main == null)
                return null;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            return Leaf(modal ?? main);
        }

        /// <summary>
        /// The page and the pages holding it are on the screen: what a renderer marks on the elements it shows (pages
        /// then send their alerts to the platform instead of queueing them).
        /// </summary>
        private static void ShownByPlatform(Element element)
        {
            // A shell page's parents (content, section, item) are not visual elements: the shell above them is shown too.
            for (; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsPlatformEnabled)
                    visual.IsPlatformEnabled = true;
            }
        }

        private static Page Leaf(Page page)
        {
            switch (page)
            {
                case Shell shell:
                    return shell.CurrentPage == null ? shell : Leaf(shell.CurrentPage);
                case NavigationPage navigationPage:
                    return navigationPage.CurrentPage == null ? page : Leaf(navigationPage.CurrentPage);
                case TabbedPage tabbedPage:
                    return tabbedPage.CurrentPage == null ? page : Leaf(tabbedPage.CurrentPage);
                case FlyoutPage flyoutPage:
                    return Leaf(flyoutPage.Detail);
                default:
                    return page;
            }
        }

        public static ScreenSnapshot Render(Dialog dialog, Action<Dialog> dialogClosed, IEnumerable<string> statusBar)
        {
            var snapshot = new ScreenSnapshot();
            var sb = new StringBuilder();
            foreach (var line in statusBar)
                sb.AppendLine("(notification) " + line);

            if (dialog != null)
            {
                dialog.Render(snapshot, sb, dialogClosed);
                snapshot.Text = sb.ToString();
                return snapshot;
            }

            var page = TopPage();
            snapshot.Page = page;
            ShownByPlatform(page);
            if (page == null)
            {
                sb.AppendLine("(no app on screen)");
                snapshot.Text = sb.ToString();
                return snapshot;
            }

            sb.AppendLine($"=== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ===");
            if (page.IsBusy)
                snapshot.Busy = true;

            var tabs = (page.Parent as TabbedPage)?.Children;
            if (tabs != null && tabs.Count > 1)
            {
                var tabbedPage = (TabbedPage)page.Parent;
                foreach (var tab in tabs)
                    Add(snapshot, sb, 0, (tab == tabbedPage.CurrentPage ? "Tab* " : "Tab: ") + tab.Title, tab, () => tabbedPage.CurrentPage = tab);
            }

            foreach (var toolbarItem in page.ToolbarItems)
                Add(snapshot, sb, 0, "Menu: " + toolbarItem.Text, toolbarItem, () => ((IMenuItemController)toolbarItem).Activate());
            // A shell page's title bar may hold views of its own (such as a home button).
            if (Shell.GetTitleView(page) is View titleView)
            {
                if (titleView.Parent == null)
                    titleView.Parent = page;
                Walk(titleView, snapshot, sb, 0);
            }

            Walk(page, snapshot, sb, 0);
            snapshot.Text = sb.ToString();
            return snapshot;
        }

        private static void Walk(Element element, ScreenSnapshot snapshot, StringBuilder sb, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (TapOf(label) is Action labelTap)
                        Add(snapshot, sb, depth, text, label, labelTap);
                    else if (!string.IsNullOrWhiteSpace(text))
                        Line(sb, depth, text);
                    return;
                case Button button:
                    Add(snapshot, sb, depth, $"({button.Text}){(button.IsEnabled ? "" : " disabled")}", button,
                        () => { if (button.IsEnabled) ((IButtonController)button).SendClicked(); });
                    return;
                case ImageButton imageButton:
                    Add(snapshot, sb, depth, $"(image button {imageButton.AutomationId ?? imageButton.Source?.ToString()})", imageButton,
                        () => { if (imageButton.IsEnabled) ((IButtonController)imageButton).SendClicked(); });
                    return;
                case Entry entry:
                    AddInput(snapshot, sb, depth, "Entry", entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text, entry.Placeholder, entry,
                        value => entry.Text = value);
                    return;
                case Editor editor:
                    AddInput(snapshot, sb, depth, "Editor", editor.Text, editor.Placeholder, editor, value => editor.Text = value);
                    return;
                case SearchBar searchBar:
                    AddInput(snapshot, sb, depth, "Search", searchBar.Text, searchBar.Placeholder, searchBar,
                        value => { searchBar.Text = value; ((ISearchBarController)searchBar).OnSearchButtonPressed(); });
                    return;
                case Switch toggle:
                    Add(snapshot, sb, depth, $"Switch: {(toggle.IsToggled ? "on" : "off")}", toggle, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox checkBox:
                    Add(snapshot, sb, depth, $"[{(checkBox.IsChecked ? "x" : " ")}]", checkBox, () => checkBox.IsChecked = !checkBox.IsChecked);
                    return;
                case RadioButton radioButton:
                    Add(snapshot, sb, depth, $"({(radioButton.IsChecked ? "o" : " ")}) {radioButton.Content}", radioButton, () => radioButton.IsChecked = true);
                    return;
                case Picker picker:
                    var pickerItem = Add(snapshot, sb, depth,
                        $"Picker {picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-")} {{{string.Join("|", picker.Items)}}}",
                        picker, null);
                    pickerItem.Pick = value =>
                    {
                        var index = picker.Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                        if (index < 0)
                            index = picker.Items.ToList().FindIndex(i => i.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
                        if (index < 0)
                            throw new ArgumentException($"No item '{value}' in the picker");
                        picker.SelectedIndex = index;
                    };
                    return;
                case DatePicker datePicker:
                    AddInput(snapshot, sb, depth, "Date", datePicker.Date.ToString("yyyy-MM-dd"), null, datePicker, value => datePicker.Date = DateTime.Parse(value));
                    return;
                case TimePicker timePicker:
                    AddInput(snapshot, sb, depth, "Time", timePicker.Time.ToString(@"hh\:mm"), null, timePicker, value => timePicker.Time = TimeSpan.Parse(value));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        snapshot.Busy = true;
                        Line(sb, depth, "(busy...)");
                    }
                    return;
                case ListView listView:
                    WalkListView(listView, snapshot, sb, depth);
                    return;
                case ItemsView itemsView:
                    WalkItemsView(itemsView, snapshot, sb, depth);
                    return;
                case SwipeItem swipeItem:
                    // A swipe action, with its text or else the code of its icon's glyph.
                    if (swipeItem.IsVisible)
                        Add(snapshot, sb, depth, "Swipe: " + (swipeItem.Text ?? ((swipeItem.IconImageSource as FontImageSource)?.Glyph is string glyph ? $"U+{(int)glyph[0]:X4}" : "")), swipeItem, swipeItem.OnInvoked);
                    return;
                case DALSAFEN.Mobile.Modules.HoursOfService.App.Controls.HOSGraphControl graph:
                    Line(sb, depth, "Graph: " + GraphText(graph));
                    return;
            }

            if (element is View view && TapOf(view) is Action tap)
            {
                // A tappable container is one line: its texts; its own controls are listed under it.
                Add(snapshot, sb, depth, string.Join(" ", Texts(view)), view, tap);
                foreach (var child in Children(view))
                    WalkControls(child, snapshot, sb, depth + 1);
                return;
            }

            foreach (var child in Children(element))
                Walk(child, snapshot, sb, depth);
        }

        /// <summary>Lists only the controls under an element whose texts were already shown.</summary>
        private static void WalkControls(Element element, ScreenSnapshot snapshot, StringBuilder sb, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is Label && TapOf((View)element) == null)
                return;
            if (element is Layout || element is ContentView || element is ScrollView)
            {
                if (TapOf((View)element) != null)
                {
                    Walk(element, snapshot, sb, depth);
                    return;
                }
                foreach (var child in Children(element))
                    WalkControls(child, snapshot, sb, depth);
                return;
            }
            Walk(element, snapshot, sb, depth);
        }

        private static void WalkListView(ListView listView, ScreenSnapshot snapshot, StringBuilder sb, int depth)
        {
            var cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            var items = listView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (listView.IsGroupingEnabled)
            {
                for (var g = 0; g < items.Count; g++)
                {
                    Line(sb, depth, "# " + CellText(cells[g]));
                    var group = cells.GetGroup(g);
                    for (var i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = group[i];
                        AddCell(snapshot, sb, depth + 1, cell, () => listView.NotifyRowTapped(gi, ii, cell));
                    }
                }
                return;
            }
            for (var i = 0; i < items.Count; i++)
            {
                var index = i;
                var cell = cells[i];
                AddCell(snapshot, sb, depth, cell, () => listView.NotifyRowTapped(index, cell));
            }
        }

        private static void AddCell(ScreenSnapshot snapshot, StringBuilder sb, int depth, Cell cell, Action tap)
        {
            // A row whose content is one tappable view (a frame with a tap gesture) is tapped there, not as a list row.
            Element content = (cell as ViewCell)?.View;
            while (content != null && !(content is View view && TapOf(view) != null) && Children(content).Count() == 1)
                content = Children(content).Single();
            if (content is View tappable && TapOf(tappable) != null)
            {
                Walk(tappable, snapshot, sb, depth);
                return;
            }
            Add(snapshot, sb, depth, CellText(cell), cell, tap);
            if (cell is ViewCell viewCell && viewCell.View != null)
                WalkControls(viewCell.View, snapshot, sb, depth + 1);
        }

        private static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : $"{textCell.Text} - {textCell.Detail}";
                case ViewCell viewCell:
                    return viewCell.View == null ? "" : string.Join(" ", Texts(viewCell.View));
                default:
                    return cell?.ToString();
            }
        }

        private static void WalkItemsView(ItemsView itemsView, ScreenSnapshot snapshot, StringBuilder sb, int depth)
        {
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                if (itemsView.EmptyView is View emptyView)
                    Walk(emptyView, snapshot, sb, depth);
                else if (itemsView.EmptyView is string emptyText)
                    Line(sb, depth, emptyText);
                return;
            }

            var rows = Rows.GetOrCreateValue(itemsView);
            var selectable = itemsView as SelectableItemsView;
            foreach (var item in items)
            {
                if (!rows.TryGetValue(item, out var row))
                {
                    var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                    var content = template?.CreateContent();
                    row = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                    row.BindingContext = item;
                    row.Parent = itemsView;
                    rows[item] = row;
                }

                var tap = TapOf(row);
                if (tap == null && selectable != null && selectable.SelectionMode != SelectionMode.None)
                {
                    var selected = item;
                    tap = () => selectable.SelectedItem = selected;
                }
                if (tap == null)
                {
                    Walk(row, snapshot, sb, depth);
                    continue;
                }
                Add(snapshot, sb, depth, string.Join(" ", Texts(row)), row, tap);
                foreach (var child in Children(row))
                    WalkControls(child, snapshot, sb, depth + 1);
            }
        }

        /// <summary>The hours-of-service day graph is drawn (SkiaSharp): shown as the duty statuses it plots on its day.</summary>
        private static string GraphText(DALSAFEN.Mobile.Modules.HoursOfService.App.Controls.HOSGraphControl graph)
        {
            var zone = DALSAFEN.Mobile.Modules.HoursOfService.App.Controls.HOSGraphControl.RulesService?.GetCurrentRuleSet()?.TimeZoneInfo ?? TimeZoneInfo.Utc;
            return string.Join(", ", (graph.Entries ?? Enumerable.Empty<DALSAFEN.Shared.HoursOfService.Common.Models.IDriverLogEntry>())
                .Where(e => e.EventType == DALSAFEN.Shared.HoursOfService.Common.Enums.HosEventType.OperatorDutyStatusChange)
                .Select(e => (Status: (DALSAFEN.Shared.HoursOfService.Common.Enums.HosOperatorDutyStatus)e.EventCode, At: TimeZoneInfo.ConvertTime(e.EventOccurredOn, zone)))
                .Where(e => e.At.Date == graph.CurrentDate.Date)
                .OrderBy(e => e.At)
                .Select(e => $"{e.Status} {e.At:h:mm tt}"));
        }

        private static IEnumerable<Element> Children(Element element)
        {
            if (element is ViewCell viewCell)
                return viewCell.View == null ? Enumerable.Empty<Element>() : new Element[] { viewCell.View };
            // An enabled swipe view's actions are there to be swiped open: listed after its content.
            if (element is SwipeView swipeView && swipeView.IsEnabled)
                return ((IElementController)element).LogicalChildren.Concat(new[] { swipeView.LeftItems, swipeView.RightItems, swipeView.TopItems, swipeView.BottomItems }.SelectMany(items => items).OfType<Element>()).ToList();
            return ((IElementController)element).LogicalChildren.ToList();
        }

        private static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            if (element is Label label)
            {
                var text = LabelText(label);
                if (!string.IsNullOrWhiteSpace(text))
                    yield return text;
                yield break;
            }
            if (element is Button || element is Entry || element is Editor || element is Picker)
                yield break;
            foreach (var child in Children(element))
                foreach (var text in Texts(child))
                    yield return text;
        }

        private static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        /// <summary>What tapping the view does: its tap gesture recognizers, if it has any.</summary>
        private static Action TapOf(View view)
        {
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
                return null;
            return () =>
            {
                foreach (var tap in taps)
                    tap.SendTapped(view);
            };
        }

        private static ScreenItem Add(ScreenSnapshot snapshot, StringBuilder sb, int depth, string text, Element element, Action tap)
        {
            var item = new ScreenItem { Number = snapshot.Items.Count + 1, Text = text ?? "", Element = element, Tap = tap };
            snapshot.Items.Add(item);
            Line(sb, depth, $"[{item.Number}] {item.Text}");
            return item;
        }

        private static void AddInput(ScreenSnapshot snapshot, StringBuilder sb, int depth, string kind, string value, string placeholder, Element element, Action<string> type)
        {
            var shown = string.IsNullOrEmpty(value) ? (string.IsNullOrEmpty(placeholder) ? "" : $"({placeholder})") : $"\"{value}\"";
            var item = Add(snapshot, sb, depth, $"{kind}: {shown}", element, null);
            item.Type = type;
        }

        private static void Line(StringBuilder sb, int depth, string text)
        {
            sb.Append(' ', Math.Min(depth, 8) * 2).AppendLine(text.Replace("\n", " ").Replace("\r", ""));
        }
    }
}
