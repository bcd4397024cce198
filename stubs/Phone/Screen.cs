// Stand-in for the Android phone: its screen. Draws the page tree as text the way the Android
// renderers would show it (top layer first: system screen, alert, popups, menu, then the page),
// numbering what the user can act on in the top layer and keeping what each number points at.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PanCardView;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    /// <summary>What a number on the screen stands for: a view, toolbar item, span, list cell
    /// (Owner the list, Extra its group, Index its row), web view link (Extra the URL) or card swipe (Extra ±1).</summary>
    public sealed record Target(object Item, object Owner, object Extra, int Index);

    /// <summary>
    /// Each Draw rebuilds the screen as text and clears Targets and Lists, so a number is valid
    /// only until the next drawing. Only the top layer gets numbers, because Layer and Alert turn
    /// numbering off once they are drawn. Each ListView keeps its scroll start and shown rows
    /// between drawings, and its cell appearing events run only after the whole text is built.
    /// </summary>
    sealed class Screen
    {
        static readonly ConditionalWeakTable<ListView, ListState> ListStates = new ConditionalWeakTable<ListView, ListState>();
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

        /// <summary>
        /// A list shows this fixed number of rows, where Android fits as many rows as the list's
        /// height allows.
        /// </summary>
        public int ListRows { get; set; } = 20;

        /// <summary>Whether the last drawing brought rows into view or out of it (the app may react).</summary>
        public bool Stirred { get; private set; }

        sealed class ListState
        {
            public int Start;
            /// <summary>The rows in view by their item: a recycling list makes new cells for the same rows.</summary>
            public Dictionary<object, Cell> Shown = new Dictionary<object, Cell>();
        }

        public string Draw()
        {
            text.Clear();
            Targets.Clear();
            Lists.Clear();
            Stirred = false;
            numbering = true;
            if (phone.App == null)
                return "(the app is not running)\n";
            if (phone.SystemPrompt != null)
                Layer("## " + phone.SystemPrompt.Value.Text, null);
            if (phone.Alerts.Count > 0)
                Alert(phone.Alerts[phone.Alerts.Count - 1].Args);
            if (phone.Listening)
                Layer("## microphone: listening (say TEXT, or back)", null);
            if (phone.FingerprintWaiting)
                Line("(fingerprint sensor waiting: finger ok|fail)");
            foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
                Layer("## popup: " + Name(popup), popup);
            var flyout = phone.App.MainPage as FlyoutPage;
            if (flyout?.IsPresented == true)
                Layer("## menu", flyout.Flyout);
            var page = phone.CurrentPage;
            if (page != null)
            {
                var bar = page.Parent is NavigationPage nav && NavigationPage.GetHasNavigationBar(page);
                Line($"== {page.Title} ({page.GetType().Name}) ==" + (!bar ? " (no title bar)"
                    : (((NavigationPage)page.Parent).StackDepth > 1 && NavigationPage.GetHasBackButton(page) ? " [back]" : "") + (flyout != null ? " [menu]" : "")));
                if (bar)
                    Toolbar(phone.ShownPages(false).SelectMany(p => p.ToolbarItems).Distinct());
                Layer(null, page);
            }
            var after = afterDraw.ToList();
            afterDraw.Clear();
            after.ForEach(a => a());
            return text.ToString();
        }

        void Layer(string title, Page page)
        {
            Line(title);
            if (page?.IsBusy == true)
                Line("(busy)");
            Walk(page);
            numbering = false;
        }

        void Alert(object args)
        {
            switch (args)
            {
                case AlertArguments a:
                    Line("## alert: " + a.Title);
                    Line(a.Message);
                    Line("answer: " + string.Join(" | ", new[] { a.Accept, a.Cancel }.Where(b => b != null)));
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

        /// <summary>Primary items by priority, then the overflow menu's ("more:"), with their badges.</summary>
        void Toolbar(IEnumerable<ToolbarItem> items)
        {
            var shown = items.OrderBy(i => i.Order == ToolbarItemOrder.Secondary ? 1 : 0).ThenBy(i => i.Priority).Select(i =>
                (i.Order == ToolbarItemOrder.Secondary ? "more: " : "") + N(i.IsEnabled ? Num(i) : 0) + (i.Text ?? Image(i.IconImageSource))
                + (phone.Badge(i) is string badge ? $" ({badge})" : "")).ToList();
            if (shown.Count > 0)
                Line("toolbar: " + string.Join("  ", shown));
        }

        void Walk(Element element)
        {
            if (element == null || element is VisualElement v && (!v.IsVisible || v.Opacity <= 0))
                return;
            phone.Hook(element);
            if (element is View view && !(view is Button || view is InputView || view is Picker)
                && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Inline(N(view.IsEnabled ? Num(view) : 0), () => Draw(view));
            else
                Draw(element);
            var swipes = element is CardsView cards ? (cards.ItemsCount > 1 ? new[] { SwipeDirection.Left, SwipeDirection.Right } : new SwipeDirection[0])
                : (element as View)?.GestureRecognizers.OfType<SwipeGestureRecognizer>().Select(g => g.Direction).Distinct().ToArray();
            if (swipes?.Length > 0)
                Line("(swipe: " + string.Join(" ", swipes.Select(d => N(Num(element, extra: d)) + d.ToString().ToLowerInvariant())) + ")");
        }

        void Draw(Element element)
        {
            switch (element)
            {
                case Label l:
                    Line(l.FormattedText != null
                        ? string.Concat(l.FormattedText.Spans.Select(s => (s.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? N(Num(s, l)) : "") + s.Text))
                        : l.TextType == TextType.Html ? StripHtml(l.Text) : l.Text);
                    break;
                case Button b: Line(N(Act(b)) + "button: " + (b.Text ?? Image(b.ImageSource)) + Off(b)); break;
                case Image i: Line(Image(i.Source)); break;
                case Entry e: Line(N(Act(e)) + $"entry \"{e.Placeholder}\": " + (e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text) + Off(e)); break;
                case InputView e: Line(N(Act(e)) + $"{e.GetType().Name.ToLowerInvariant()} \"{e.Placeholder}\": {e.Text}" + Off(e)); break;
                case Picker p:
                    Line(N(Act(p)) + $"picker \"{p.Title}\": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")
                        + " (" + string.Join(" | ", p.Items.Take(15)) + (p.Items.Count > 15 ? " | ..." : "") + ")" + Off(p));
                    break;
                case DatePicker d: Line(N(Act(d)) + "date: " + d.Date.ToString("yyyy-MM-dd") + Off(d)); break;
                case Switch s: Line(N(Act(s)) + "switch: " + (s.IsToggled ? "on" : "off") + Off(s)); break;
                case CheckBox c: Line(N(Act(c)) + "checkbox: " + (c.IsChecked ? "[x]" : "[ ]") + Off(c)); break;
                case ActivityIndicator a: Line(a.IsRunning ? "(loading...)" : null); break;
                case ProgressBar p: Line($"(progress {p.Progress:P0})"); break;
                case WebView w: Web(w); break;
                case ListView l: List(l); break;
                case ZXingScannerView z: Line("[camera scanner" + (z.IsScanning ? ": scanning, scan TEXT" : "") + "]"); break;
                case CardsView c:
                    Walk(c.CurrentView);
                    Line(c.ItemsCount > 1 ? $"(card {c.SelectedIndex + 1} of {c.ItemsCount})" : null);
                    break;
                case ContentPage p: Walk(p.Content); break;
                case ScrollView s: Walk(s.Content); break;
                case ContentView c: Walk(c.Content); break;
                case Grid g: g.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList().ForEach(Walk); break;
                // Views not matched above, such as Slider, Stepper, TimePicker or CollectionView,
                // draw nothing and get no number, though Android shows them.
                case Layout<View> l: l.Children.ToList().ForEach(Walk); break;
            }
        }

        /// <summary>A popup is named after the app's view inside its dialog page.</summary>
        static string Name(Page popup)
        {
            Element e = popup;
            while ((e = (e as ContentPage)?.Content ?? (e as ContentView)?.Content) != null)
                if (!e.GetType().Namespace.StartsWith("Xamarin"))
                    return e.GetType().Name;
            return popup.GetType().Name;
        }

        string Image(ImageSource source) =>
            source is FileImageSource f ? $"[image {f.File}]" : source is UriImageSource u ? $"[image {u.Uri}]"
                : source is StreamImageSource s ? Streamed.GetValue(s, Load) : source == null ? null : "[image]";

        static readonly ConditionalWeakTable<StreamImageSource, string> Streamed = new ConditionalWeakTable<StreamImageSource, string>();

        /// <summary>The renderer reads a stream source once, when the image is first shown. A source
        /// that fails, or data that is no image, is logged as a warning and the image stays empty.</summary>
        string Load(StreamImageSource source)
        {
            try
            {
                using (var stream = source.Stream(CancellationToken.None).Result)
                using (var bytes = new MemoryStream())
                {
                    stream?.CopyTo(bytes);
                    if (SKBitmap.DecodeBounds(bytes.ToArray()).IsEmpty)
                        throw new InvalidDataException("the data is no image");
                    return $"[image {bytes.Length} bytes]";
                }
            }
            catch (Exception e)
            {
                phone.Print("warning: the image failed to load: " + e.GetBaseException().Message);
                return null;
            }
        }

        void Web(WebView web)
        {
            // A URL source shows only its address and an HTML source only its text and links,
            // where Android's WebView loads and renders the page.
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

        /// <summary>A list shows ListRows rows from where it is scrolled to; the rows that come into
        /// view get ItemAppearing, those that leave ItemDisappearing, as on the phone.</summary>
        void List(ListView list)
        {
            if (numbering)
                Lists.Add(list);
            if (list.Header is View header)
                Walk(header);
            if (list.IsRefreshing)
                Line("(refreshing...)");
            var items = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            var rows = new List<(int Group, int Index)>();
            for (var g = 0; g < (list.IsGroupingEnabled ? items.Count : 1); g++)
                rows.AddRange(Enumerable.Range(-1, (list.IsGroupingEnabled ? items.GetGroup(g) : items).Count + 1).Select(i => (g, i)).Skip(list.IsGroupingEnabled ? 0 : 1));
            var state = ListStates.GetOrCreateValue(list);
            state.Start = Math.Max(0, Math.Min(state.Start, rows.Count - ListRows));
            if (state.Start > 0)
                Line($"({state.Start} rows above: scroll up)");
            var shown = new Dictionary<object, Cell>();
            foreach (var (group, index) in rows.Skip(state.Start).Take(ListRows))
            {
                var cell = index < 0 ? items[group] : (list.IsGroupingEnabled ? items.GetGroup(group) : items)[index];
                if (index >= 0)
                    shown[cell.BindingContext ?? cell] = cell;
                Inline(index < 0 ? "-- " : N(list.IsEnabled && cell.IsEnabled ? Num(cell, list, group, index) : 0), () =>
                {
                    if (cell is ViewCell v)
                        Walk(v.View);
                    else if (cell is TextCell t)
                    {
                        Line(t.Text);
                        Line(t.Detail);
                    }
                });
                foreach (var action in cell.ContextActions)
                    Line("   " + N(action.IsEnabled ? Num(action) : 0) + "hold: " + action.Text);
            }
            if (rows.Count > state.Start + ListRows)
                Line($"({rows.Count - state.Start - ListRows} more rows: scroll)");
            if (list.Footer is View footer)
                Walk(footer);
            var gone = state.Shown.Where(r => !shown.ContainsKey(r.Key)).Select(r => r.Value).ToList();
            var come = shown.Where(r => !state.Shown.ContainsKey(r.Key)).Select(r => r.Value).ToList();
            state.Shown = shown;
            Stirred |= gone.Count + come.Count > 0;
            // These events fire once the whole screen is drawn and only for rows that changed by
            // item between drawings, not while the user scrolls as on Android.
            afterDraw.Add(() =>
            {
                gone.ForEach(list.SendCellDisappearing);
                come.ForEach(list.SendCellAppearing);
            });
        }

        /// <summary>
        /// Scrolling moves by whole pages of ListRows rows and may overshoot; List clamps Start
        /// into range at the next drawing.
        /// </summary>
        public void Scroll(int pages) => Lists.ForEach(l => ListStates.GetOrCreateValue(l).Start += pages * ListRows);

        /// <summary>ListView.ScrollTo: the row comes to the top (Start, Center) or the bottom (End, MakeVisible).</summary>
        public void ScrollTo(ListView list, object item, ScrollToPosition position)
        {
            var rows = list.ItemsSource?.Cast<object>().SelectMany(g => list.IsGroupingEnabled ? new[] { g }.Concat(((IEnumerable)g).Cast<object>()) : new[] { g }).ToList();
            var index = rows?.IndexOf(item) ?? -1;
            if (index >= 0)
                ListStates.GetOrCreateValue(list).Start = position == ScrollToPosition.End || position == ScrollToPosition.MakeVisible ? index - ListRows + 1 : index;
        }

        int Num(object item, object owner = null, object extra = null, int index = 0)
        {
            if (!numbering)
                return 0;
            Targets.Add(new Target(item, owner, extra, index));
            return Targets.Count;
        }

        int Act(VisualElement element) => element.IsEnabled ? Num(element) : 0;

        static string Off(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        static string N(int number) => number > 0 ? $"[{number}] " : "";

        void Line(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;
            line = string.Join(" / ", line.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            if (parts == null)
                text.AppendLine(line);
            else
            {
                parts.Add(prefix + line);
                prefix = null;
            }
        }

        /// <summary>Draws a list row or a tappable group on one line, its pieces joined by " | ".</summary>
        void Inline(string head, Action draw)
        {
            if (parts != null)
            {
                prefix += head;
                draw();
                if (head.Length > 0 && prefix != null && prefix.EndsWith(head))
                {
                    parts.Add(prefix + "(tap area)");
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
                Line(line.Length > 0 ? head + line : head.StartsWith("[") ? head + "(tap area)" : null);
            }
        }
    }
}
