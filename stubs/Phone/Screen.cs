// Stand-in for the Android phone: its screen. Draws the page tree as text the way the Android
// renderers would show it (top layer first: alert, popups, menu, then the page), numbering what a
// user can act on, and keeps what each number points at for the next command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using PanCardView;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    /// <summary>What a number on the screen stands for.</summary>
    public sealed class Target
    {
        public Target(object item, object owner = null, object extra = null, int group = 0, int index = 0)
        {
            Item = item;
            Owner = owner;
            Extra = extra;
            Group = group;
            Index = index;
        }

        public object Item { get; }
        public object Owner { get; }
        public object Extra { get; }
        public int Group { get; }
        public int Index { get; }
    }

    sealed class Screen
    {
        static readonly ConditionalWeakTable<ListView, ListState> ListStates = new ConditionalWeakTable<ListView, ListState>();
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> Realized = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        readonly Phone phone;
        readonly StringBuilder text = new StringBuilder();
        readonly List<Action> afterDraw = new List<Action>();
        List<string> parts;
        string prefix;
        bool numbering;

        public Screen(Phone phone) => this.phone = phone;

        public List<Target> Targets { get; } = new List<Target>();

        /// <summary>The lists of the top layer, which `scroll` moves.</summary>
        public List<ListView> Lists { get; } = new List<ListView>();

        public int ListRows { get; set; } = 20;

        /// <summary>Whether the last drawing brought rows into view or out of it (the app may react).</summary>
        public bool Stirred { get; private set; }

        sealed class ListState
        {
            public int Start;
            public HashSet<Cell> Shown = new HashSet<Cell>();
        }

        public string Draw()
        {
            text.Clear();
            Targets.Clear();
            Stirred = false;
            Lists.Clear();
            numbering = true;
            var app = phone.App;
            if (app == null)
                return "(the app is not running)\n";

            if (phone.SystemPrompt != null)
                Layer("## " + phone.SystemPrompt.Value.Text, null);
            if (phone.Alerts.Count > 0)
                DrawAlert(phone.Alerts[phone.Alerts.Count - 1].Args);
            if (phone.Speech.Listening)
                Layer("## microphone: listening (say TEXT, or back)", null);
            if (phone.Fingerprint.Waiting)
                Line("(fingerprint sensor waiting: finger ok|fail)");
            foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
                Layer("## popup: " + Name(popup), popup);

            var root = app.MainPage;
            if (root is FlyoutPage flyout && flyout.IsPresented)
                Layer("## menu", flyout.Flyout);
            var page = phone.CurrentPage;
            if (page != null)
            {
                Line(Header(page));
                if (HasBar(page))
                    Toolbar(phone.ShownPages().Where(p => !(p == (root as FlyoutPage)?.Flyout)));
                var titleView = NavigationPage.GetTitleView(page);
                if (titleView != null)
                    Walk(titleView);
                if (page.IsBusy)
                    Line("(busy)");
                Walk(page);
            }
            var after = afterDraw.ToList();
            afterDraw.Clear();
            foreach (var action in after)
                action();
            return text.ToString();
        }

        #region Layers
        void Layer(string title, Page page)
        {
            Line(title);
            if (page != null)
            {
                if (page.IsBusy)
                    Line("(busy)");
                Walk(page);
            }
            numbering = false;
        }

        void DrawAlert(object args)
        {
            switch (args)
            {
                case AlertArguments a:
                    Line("## alert: " + a.Title);
                    Line(a.Message);
                    Line("answer: " + string.Join(" | ", new[] { a.Accept, a.Cancel }.Where(s => s != null)));
                    break;
                case ActionSheetArguments s:
                    Line("## choose: " + s.Title);
                    Line("answer: " + string.Join(" | ", (s.Buttons ?? new string[0]).Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null)));
                    break;
                case PromptArguments p:
                    Line("## prompt: " + p.Title);
                    Line(p.Message);
                    Line($"answer TEXT (\"{p.Placeholder}\", now \"{p.InitialValue}\") | {p.Cancel}");
                    break;
            }
            numbering = false;
        }

        string Header(Page page)
        {
            var header = $"== {page.Title} ({Name(page)}) ==";
            if (!HasBar(page))
                return header + " (no title bar)";
            if (page.Parent is NavigationPage nav && nav.StackDepth > 1 && NavigationPage.GetHasBackButton(page))
                header += " [back]";
            if (phone.App.MainPage is FlyoutPage)
                header += " [menu]";
            return header;
        }

        static bool HasBar(Page page) => page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page);

        void Toolbar(IEnumerable<Page> pages)
        {
            var items = pages.SelectMany(p => p.ToolbarItems).Distinct()
                .OrderBy(i => i.Order == ToolbarItemOrder.Secondary ? 1 : 0).ThenBy(i => i.Priority).ToList();
            if (items.Count == 0)
                return;
            var line = items.Select(i =>
            {
                var badge = phone.Badges.Get(i);
                var label = i.Text ?? Image(i.IconImageSource);
                return (i.Order == ToolbarItemOrder.Secondary ? "more: " : "") + N(i.IsEnabled ? Num(i) : 0) + label + (badge != null ? $" ({badge})" : "");
            });
            Line("toolbar: " + string.Join("  ", line));
        }
        #endregion

        #region Views
        void Walk(Element element)
        {
            if (element == null || element is VisualElement v && (!v.IsVisible || v.Opacity <= 0))
                return;
            phone.Hook(element);
            if (element is View view && !(view is Button || view is ImageButton || view is InputView || view is Picker)
                && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                Inline(N(view.IsEnabled ? Num(view) : 0), () => Draw(view));
                return;
            }
            Draw(element);
        }

        void Draw(Element element)
        {
            switch (element)
            {
                case Label label: Line(LabelText(label)); break;
                case Button b: Line(N(Act(b)) + "button: " + (b.Text ?? Image(b.ImageSource)) + Off(b)); break;
                case ImageButton b: Line(N(Act(b)) + "button: " + Image(b.Source) + Off(b)); break;
                case Image i: Line(Image(i.Source)); break;
                case SearchBar s: Line(N(Act(s)) + $"search \"{s.Placeholder}\": {s.Text}" + Off(s)); break;
                case Entry e: Line(N(Act(e)) + $"entry \"{e.Placeholder}\": " + (e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text) + Off(e)); break;
                case Editor e: Line(N(Act(e)) + $"editor \"{e.Placeholder}\": {e.Text}" + Off(e)); break;
                case Picker p:
                    var options = p.Items.Take(15).ToList();
                    Line(N(Act(p)) + $"picker \"{p.Title}\": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")
                        + " (" + string.Join(" | ", options) + (p.Items.Count > options.Count ? " | ..." : "") + ")" + Off(p));
                    break;
                case DatePicker d: Line(N(Act(d)) + "date: " + d.Date.ToString("yyyy-MM-dd") + Off(d)); break;
                case TimePicker t: Line(N(Act(t)) + "time: " + t.Time.ToString(@"hh\:mm") + Off(t)); break;
                case Switch s: Line(N(Act(s)) + "switch: " + (s.IsToggled ? "on" : "off") + Off(s)); break;
                case CheckBox c: Line(N(Act(c)) + "checkbox: " + (c.IsChecked ? "[x]" : "[ ]") + Off(c)); break;
                case Stepper s: Line(N(Act(s)) + $"stepper: {s.Value}" + Off(s)); break;
                case Slider s: Line(N(Act(s)) + $"slider: {s.Value}" + Off(s)); break;
                case ActivityIndicator a: if (a.IsRunning) Line("(loading...)"); break;
                case ProgressBar p: Line($"(progress {p.Progress:P0})"); break;
                case WebView w: Web(w); break;
                case ListView l: List(l); break;
                case TableView t: Table(t); break;
                case ItemsView i: Items(i); break;
                case ZXingScannerView z: Line("[camera scanner" + (z.IsScanning ? ": scanning, scan TEXT" : "") + "]"); break;
                case CardsView c:
                    foreach (var kid in Kids(c))
                        Walk(kid);
                    if (c.ItemsCount > 1)
                        Line($"(card {c.SelectedIndex + 1} of {c.ItemsCount}) {N(Num(c, extra: -1))}previous {N(Num(c, extra: 1))}next");
                    break;
                default:
                    foreach (var kid in Kids(element))
                        Walk(kid);
                    break;
            }
        }

        static IEnumerable<Element> Kids(Element element)
        {
            switch (element)
            {
                case ContentPage p: return new[] { p.Content };
                case ScrollView s: return new[] { s.Content };
                case ContentView c: return new[] { c.Content };
                case Grid g: return g.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
                case Layout<View> l: return l.Children;
                case Layout l: return ((IElementController)l).LogicalChildren;
                default: return Enumerable.Empty<Element>();
            }
        }

        string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s =>
                    (s.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? N(Num(s, label)) : "") + s.Text));
            return label.TextType == TextType.Html ? StripHtml(label.Text) : label.Text;
        }

        static string Image(ImageSource source)
        {
            switch (source)
            {
                case null: return null;
                case FileImageSource f: return $"[image {f.File}]";
                case UriImageSource u: return $"[image {u.Uri}]";
                case FontImageSource f: return $"[icon {f.Glyph}]";
                default: return "[image]";
            }
        }

        void Web(WebView web)
        {
            if (web.Source is UrlWebViewSource url)
            {
                Line($"[web page {url.Url}]");
                return;
            }
            var html = (web.Source as HtmlWebViewSource)?.Html ?? "";
            Line(StripHtml(html));
            foreach (Match link in Regex.Matches(html, "<a\\s[^>]*href\\s*=\\s*[\"']([^\"']+)[\"'][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                Line(N(Num(web, extra: WebUtility.HtmlDecode(link.Groups[1].Value))) + "link: " + StripHtml(link.Groups[2].Value));
        }

        public static string StripHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            html = Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html = Regex.Replace(html, "<br\\s*/?>|</(p|div|li|h\\d|tr)>", "\n", RegexOptions.IgnoreCase);
            html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", ""));
            return string.Join("\n", html.Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0));
        }
        #endregion

        #region Lists
        void List(ListView list)
        {
            if (numbering)
                Lists.Add(list);
            DrawHeader(list.Header, list.HeaderTemplate);
            if (list.IsRefreshing)
                Line("(refreshing...)");
            var items = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            var rows = new List<(Cell Cell, int Group, int Index, bool Header)>();
            for (var g = 0; g < (list.IsGroupingEnabled ? items.Count : 1); g++)
            {
                var group = list.IsGroupingEnabled ? items.GetGroup(g) : items;
                if (list.IsGroupingEnabled)
                    rows.Add((null, g, -1, true));
                for (var i = 0; i < group.Count; i++)
                    rows.Add((null, g, i, false));
            }
            var state = ListStates.GetOrCreateValue(list);
            state.Start = Math.Max(0, Math.Min(state.Start, rows.Count - ListRows));
            if (state.Start > 0)
                Line($"({state.Start} rows above: scroll up)");
            var shown = new HashSet<Cell>();
            foreach (var row in rows.Skip(state.Start).Take(ListRows))
            {
                var cell = row.Header ? items[row.Group] : (list.IsGroupingEnabled ? items.GetGroup(row.Group) : items)[row.Index];
                if (row.Header)
                {
                    Inline("-- ", () => DrawCell(cell));
                    continue;
                }
                shown.Add(cell);
                Inline(N(list.IsEnabled && cell.IsEnabled ? Num(cell, list, group: row.Group, index: row.Index) : 0), () => DrawCell(cell));
                foreach (var action in cell.ContextActions)
                    Line("   " + N(action.IsEnabled ? Num(action) : 0) + "hold: " + action.Text);
            }
            if (rows.Count > state.Start + ListRows)
                Line($"({rows.Count - state.Start - ListRows} more rows: scroll)");
            DrawHeader(list.Footer, list.FooterTemplate);
            var gone = state.Shown.Except(shown).ToList();
            var come = shown.Except(state.Shown).ToList();
            state.Shown = shown;
            Stirred |= gone.Count + come.Count > 0;
            afterDraw.Add(() =>
            {
                gone.ForEach(list.SendCellDisappearing);
                come.ForEach(list.SendCellAppearing);
            });
        }

        void DrawCell(Cell cell)
        {
            switch (cell)
            {
                case ViewCell v: Walk(v.View); break;
                case ImageCell i: Line(Image(i.ImageSource)); Line(i.Text); Line(i.Detail); break;
                case TextCell t: Line(t.Text); Line(t.Detail); break;
                case SwitchCell s: Line(N(Num(s)) + s.Text + ": " + (s.On ? "on" : "off")); break;
                case EntryCell e: Line(N(Num(e)) + $"{e.Label} \"{e.Placeholder}\": {e.Text}"); break;
            }
        }

        void DrawHeader(object header, DataTemplate template)
        {
            if (header is View view)
                Walk(view);
            else if (header != null && template?.CreateContent() is View made)
            {
                made.BindingContext = header;
                Walk(made);
            }
            else if (header != null)
                Line(header.ToString());
        }

        public void Scroll(int pages)
        {
            foreach (var list in Lists)
                ListStates.GetOrCreateValue(list).Start += pages * ListRows;
        }

        public void ScrollTo(ListView list, object item, ScrollToPosition position)
        {
            var index = 0;
            foreach (var row in list.IsGroupingEnabled ? list.ItemsSource.Cast<IEnumerable>().SelectMany(g => new object[] { g }.Concat(g.Cast<object>())) : list.ItemsSource.Cast<object>())
            {
                if (Equals(row, item))
                {
                    ListStates.GetOrCreateValue(list).Start = position == ScrollToPosition.End || position == ScrollToPosition.MakeVisible ? index - ListRows + 1 : index;
                    return;
                }
                index++;
            }
        }

        void Table(TableView table)
        {
            var model = ((ITableViewController)table).Model;
            for (var s = 0; s < model.GetSectionCount(); s++)
            {
                var title = model.GetSectionTitle(s);
                if (!string.IsNullOrEmpty(title))
                    Line("-- " + title);
                for (var r = 0; r < model.GetRowCount(s); r++)
                {
                    var cell = model.GetCell(s, r);
                    Inline(N(cell.IsEnabled ? Num(cell, table, group: s, index: r) : 0), () => DrawCell(cell));
                }
            }
        }

        void Items(ItemsView view)
        {
            var structured = view as StructuredItemsView;
            DrawHeader(structured?.Header, structured?.HeaderTemplate);
            var items = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
                DrawHeader(view.EmptyView, view.EmptyViewTemplate);
            var realized = Realized.GetOrCreateValue(view);
            foreach (var gone in realized.Keys.Except(items).ToList())
                realized.Remove(gone);
            var selectable = view as SelectableItemsView;
            foreach (var item in items.Take(50))
            {
                if (item == null)
                    continue;
                if (!realized.TryGetValue(item, out var cellView))
                {
                    var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                    var content = template?.CreateContent();
                    cellView = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item.ToString() };
                    cellView.BindingContext = item;
                    cellView.Parent = view;
                    realized[item] = cellView;
                }
                var canSelect = selectable != null && selectable.SelectionMode != SelectionMode.None && view.IsEnabled;
                var selected = selectable != null && (Equals(selectable.SelectedItem, item) || selectable.SelectedItems?.Contains(item) == true);
                Inline(N(canSelect ? Num(item, view) : 0) + (selected ? "(selected) " : ""), () => Walk(cellView));
            }
            if (items.Count > 50)
                Line($"({items.Count - 50} more items)");
            DrawHeader(structured?.Footer, structured?.FooterTemplate);
        }
        #endregion

        #region Text
        int Num(object item, object owner = null, object extra = null, int group = 0, int index = 0)
        {
            if (!numbering)
                return 0;
            Targets.Add(new Target(item, owner, extra, group, index));
            return Targets.Count;
        }

        int Act(VisualElement element) => element.IsEnabled ? Num(element) : 0;

        static string Off(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        static string N(int number) => number > 0 ? $"[{number}] " : "";

        static string Name(object o) => o.GetType().Name;

        void Line(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;
            line = string.Join(" / ", line.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            if (parts != null)
            {
                parts.Add(prefix + line);
                prefix = null;
            }
            else
                text.AppendLine(line);
        }

        /// <summary>Draws a row or a tappable group on one line, its pieces joined by " | ".</summary>
        void Inline(string head, Action draw)
        {
            if (parts != null)
            {
                prefix += head;
                draw();
                if (head.Length > 0 && prefix != null && prefix.EndsWith(head))
                {
                    parts.Add(prefix + "(empty)");
                    prefix = null;
                }
                return;
            }
            parts = new List<string>();
            try { draw(); }
            finally
            {
                var line = string.Join(" | ", parts);
                parts = null;
                prefix = null;
                Line(head.Length > 0 && line.Length == 0 ? head + "(empty)" : head + line);
            }
        }
        #endregion
    }
}
