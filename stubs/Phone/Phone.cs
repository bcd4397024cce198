// Stand-in for the Android phone: starts SolriDex as the Android head does (MainActivity) on a
// headless Xamarin.Forms platform, plays the renderers' part in the page life cycle and alerts,
// and takes a user's commands. Tests drive it in-process: Start, Do(command), the device hooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator;
using PanCardView;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SolriDex;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Services;
using UnhandledExceptionSender;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public sealed class Phone : IDisposable
    {
        public const string Commands = "tap N, type N TEXT, enter N [TEXT], pick N TEXT, toggle N, back, menu, answer TEXT, scroll [up], show, wait S, "
            + "scan TEXT, say TEXT, photo FILE, finger ok|fail, locate LAT LON, offline, online, sleep, resume, quit";
        static readonly object Gate = new object();
        static Phone current;
        readonly List<string> lines = new List<string>();
        readonly ConditionalWeakTable<Element, object> hooked = new ConditionalWeakTable<Element, object>();
        readonly Screen screen;
        List<Page> shown = new List<Page>();

        /// <summary>The phone keeps its data (properties, SQLite, secure storage) in dataDir, by default
        /// PHONE_DATA or stubs/Phone/data.</summary>
        public Phone(string dataDir = null)
        {
            DataDir = Path.GetFullPath(dataDir ?? DefaultDataDir);
            screen = new Screen(this);
            Fingerprint = new LocalAuth(this);
        }

        public static string DefaultDataDir => string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PHONE_DATA"))
            ? Path.Combine(SourceDir(), "data") : Environment.GetEnvironmentVariable("PHONE_DATA");

        static string SourceDir([CallerFilePath] string path = "") => Path.GetDirectoryName(path);

        #region State and device hooks
        public string DataDir { get; }
        public MainLoop Loop { get; private set; }
        public Application App { get; private set; }
        /// <summary>How long the app must stay quiet before the screen is printed.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(250);
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);
        public int ListRows { get => screen.ListRows; set => screen.ListRows = value; }
        public string AppVersion { get; set; } = "2020.1.5";
        public string PackageName { get; set; } = "com.solridex.droid";
        public LocalAuthHelper.LocalAuthType LocalAuthType { get; set; } = LocalAuthHelper.LocalAuthType.TouchId;
        public string ClipboardText { get; set; }
        public List<Uri> Opened { get; } = new List<Uri>();
        public List<Exception> Crashes { get; } = new List<Exception>();
        /// <summary>Every line printed apart from screens: toasts, links, clipboard, analytics, crashes.</summary>
        public List<string> Log { get; } = new List<string>();
        /// <summary>Raised with each such line as it happens (on any thread).</summary>
        public event Action<string> Output;
        /// <summary>Open alerts, action sheets and prompts, oldest first, with the page that asked.</summary>
        public List<(Page Page, object Args)> Alerts { get; } = new List<(Page, object)>();
        /// <summary>The numbered targets of the last screen; Targets[0] is number 1.</summary>
        public IReadOnlyList<Target> Targets => screen.Targets;
        /// <summary>A system screen over the app, waiting for the user: a permission prompt
        /// ("permission", answer allow|deny), the camera or the gallery ("camera"/"gallery", photo FILE).</summary>
        public (string Kind, string Text, TaskCompletionSource<string> Answer)? SystemPrompt { get; private set; }
        internal SpeechToText Speech { get; } = new SpeechToText();
        internal LocalAuth Fingerprint { get; }
        internal ToolbarBadges Badges { get; } = new ToolbarBadges();
        public string Badge(ToolbarItem item) => Badges.Get(item);

        public void Print(string line)
        {
            lock (lines)
            {
                lines.Add(line);
                Log.Add(line);
            }
            Output?.Invoke(line);
        }
        #endregion

        #region Start
        /// <summary>Starts the app as MainActivity does, with the deep link (or null), and returns the first screen.</summary>
        public string Start(string deepLink = null)
        {
            if (typeof(Connectivity).GetMethod(nameof(Connectivity.SetNetworkAccess)) == null)
                throw new InvalidOperationException("Xamarin.Essentials is the package's reference assembly: exclude its assets (ExcludeAssets=\"all\") so the stand-in is used.");
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            Environment.SetEnvironmentVariable("PHONE_DATA", DataDir);
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(DataDir, "Documents"));
            _ = HttpWatch.Instance;
            lock (Gate)
            {
                if (current == null)
                {
                    AppDomain.CurrentDomain.UnhandledException += (s, e) => current?.Crash(e.ExceptionObject as Exception, "crash");
                    TaskScheduler.UnobservedTaskException += (s, e) =>
                    {
                        current?.Crash(e.Exception, "unobserved");
                        e.SetObserved();
                    };
                }
                current = this;
            }
            Loop = new MainLoop { Crashed = e => Crash(e, "crash"), AfterEach = Sync };
            PopupNavigation.SetInstance(null);
            Loop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(Loop, uri => { Opened.Add(uri); Print("opened: " + uri); });
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(Path.Combine(DataDir, "properties.xml")));
                DependencyService.RegisterSingleton<IVersions>(new Versions(this));
                DependencyService.RegisterSingleton<ILocalAuth>(Fingerprint);
                DependencyService.RegisterSingleton<IClipboard>(new Clipboard(this));
                DependencyService.RegisterSingleton<IFirebaseAnalytics>(new Analytics(this));
                DependencyService.RegisterSingleton<ISettingsService>(new SettingsService(this));
                DependencyService.RegisterSingleton<IMessage>(new Toasts(this));
                DependencyService.RegisterSingleton<IHttpMessageHandlerService>(new HttpHandlers());
                DependencyService.RegisterSingleton<IMediaService>(new MediaService());
                DependencyService.RegisterSingleton<ISpeechToText>(Speech);
                DependencyService.RegisterSingleton<IToolbarItemBadgeService>(Badges);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Alerts.Add((page, args)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Alerts.Add((page, args)));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Alerts.Add((page, args)));
                Connectivity.SetNetworkAccess(NetworkAccess.Internet);
                foreach (var permission in new[] { Permission.Camera, Permission.Microphone, Permission.Speech })
                    CrossPermissions.SetStatus(permission, PermissionStatus.Unknown);
                CrossPermissions.PromptHandler = async permission =>
                    await Ask("permission", $"allow SolriDex to use the {permission.ToString().ToLowerInvariant()}? answer allow | deny") == "allow"
                        ? PermissionStatus.Granted : PermissionStatus.Denied;
                CrossMedia.PhotoPathProvider = camera => Ask(camera ? "camera" : "gallery", (camera ? "camera open" : "photo gallery") + ": photo FILE, or back");
                SolriDex.App.ScreenWidth = PhoneDeviceInfo.Width;
                SolriDex.App.ScreenHeight = PhoneDeviceInfo.Height;
                App = new App(deepLink);
                App.DescendantAdded += (s, e) => Hook(e.Element);
                App.SendStart();
            });
            return Show();
        }

        Task<string> Ask(string kind, string text)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            SystemPrompt = (kind, text, answer);
            return answer.Task;
        }

        bool Reply(string kind, string answer)
        {
            if (SystemPrompt == null || kind != null && SystemPrompt.Value.Kind != kind)
                return false;
            var prompt = SystemPrompt.Value;
            SystemPrompt = null;
            prompt.Answer.SetResult(answer);
            return true;
        }

        void Crash(Exception e, string kind)
        {
            if (e == null)
                return;
            Crashes.Add(e);
            Print($"{kind}: {e.GetType().Name}: {e.Message}");
            // The head reports to 002; its async void work runs where a failure can't loop back here.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new QuietContext());
            try { ApiExceptionHandler.SendException(e); }
            catch (Exception) { }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        sealed class QuietContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) =>
                ThreadPool.QueueUserWorkItem(_ => { try { d(state); } catch (Exception) { } });
        }
        #endregion

        #region Pages as the renderers see them
        /// <summary>The pages on screen, root first: flyout (when open), detail, navigation tops, modal.</summary>
        public List<Page> ShownPages(bool withFlyout = true)
        {
            var list = new List<Page>();
            void Add(Page page)
            {
                if (page == null || list.Contains(page))
                    return;
                list.Add(page);
                if (page is FlyoutPage flyout)
                {
                    if (withFlyout && flyout.IsPresented)
                        Add(flyout.Flyout);
                    Add(flyout.Detail);
                }
                else if (page is IPageContainer<Page> container)
                    Add(container.CurrentPage);
            }
            Add(App?.MainPage);
            Add(App?.MainPage?.Navigation.ModalStack.LastOrDefault());
            return list;
        }

        /// <summary>The page the user looks at under any popup or menu.</summary>
        public Page LeafPage() => ShownPages(false).LastOrDefault();

        /// <summary>Sends Appearing and Disappearing as the Android renderers would, after every main-loop step.</summary>
        void Sync()
        {
            for (var round = 0; round < 5 && App != null; round++)
            {
                var now = ShownPages();
                var gone = shown.Except(now).Reverse().ToList();
                var come = now.Except(shown).ToList();
                shown = now;
                foreach (var popup in PopupNavigation.Instance.PopupStack)
                    Enable(popup);
                if (gone.Count == 0 && come.Count == 0)
                    return;
                gone.ForEach(p => p.SendDisappearing());
                foreach (var page in come)
                {
                    Enable(page);
                    page.SendAppearing();
                }
            }
        }

        void Enable(Page page)
        {
            if (page == null || page.IsPlatformEnabled)
                return;
            page.IsPlatformEnabled = true;
            HookTree(page);
            if (page is FlyoutPage flyout)
                Enable(flyout.Flyout);
        }

        /// <summary>Answers what a renderer would: finished scrolls, list positions.</summary>
        internal void Hook(Element element)
        {
            if (!(element is ScrollView || element is ListView) || !hooked.TryAdd(element, null))
                return;
            if (element is ScrollView scroll)
                scroll.ScrollToRequested += (s, e) => scroll.SendScrollFinished();
            else if (element is ListView list)
                list.ScrollToRequested += (s, e) => Screen.ScrollTo(list, ((ITemplatedItemsListScrollToRequestedEventArgs)e).Item, e.Position, ListRows);
        }

        void HookTree(Element element)
        {
            Hook(element);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                HookTree(child);
        }
        #endregion

        #region Commands
        /// <summary>Runs one command and returns the lines printed meanwhile and the screen once the app is idle.</summary>
        public string Do(string command)
        {
            var text = (command ?? "").Trim();
            var space = text.IndexOf(' ');
            var verb = (space < 0 ? text : text.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : text.Substring(space + 1).Trim();
            string message = null;
            if (verb == "wait")
            {
                if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                else
                    message = "wait S: S is a number of seconds";
            }
            else if (verb != "show" && verb != "")
                message = Loop.Invoke(() =>
                {
                    try { return Act(verb, rest); }
                    catch (Exception e) when (!(e is PhoneException))
                    {
                        Crash(e, "crash");
                        return null;
                    }
                    catch (PhoneException e) { return e.Message; }
                });
            return Show(message);
        }

        /// <summary>Waits until the app is idle and returns the lines printed meanwhile and the screen.</summary>
        public string Show(string message = null)
        {
            string screenText = null;
            for (var round = 0; round < 3; round++)
            {
                var idle = WaitIdle();
                var before = Loop.LastActivity;
                screenText = (idle ? "" : "(still busy)\n") + Loop.Invoke(screen.Draw);
                Thread.Sleep(20);
                if (!Loop.Busy && Loop.LastActivity == before && HttpWatch.Instance.Pending(TimeSpan.FromSeconds(20)) == 0)
                    break;
            }
            var result = new StringBuilder();
            lock (lines)
            {
                lines.ForEach(l => result.AppendLine(l));
                lines.Clear();
            }
            if (message != null)
                result.AppendLine("! " + message);
            return result.Append(screenText).ToString();
        }

        /// <summary>True once the main loop is empty and no request is in flight for Settle; false after MaxWait.</summary>
        public bool WaitIdle()
        {
            var deadline = Environment.TickCount64 + (long)MaxWait.TotalMilliseconds;
            while (Environment.TickCount64 < deadline)
            {
                var http = HttpWatch.Instance;
                var last = Math.Max(Loop.LastActivity, http.LastActivity);
                if (!Loop.Busy && http.Pending(TimeSpan.FromSeconds(20)) == 0 && Environment.TickCount64 - last >= Settle.TotalMilliseconds)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>Runs code on the main thread (for tests that look at or change the app directly).</summary>
        public T Run<T>(Func<T> func) => Loop.Invoke(func);

        public void Run(Action action) => Loop.Invoke(action);

        sealed class PhoneException : Exception
        {
            public PhoneException(string message) : base(message) { }
        }

        string Act(string verb, string rest)
        {
            switch (verb)
            {
                case "tap": return Tap(Number(rest));
                case "type": return Type(Number(rest).Item, Text(rest), false);
                case "enter": return Type(Number(rest).Item, rest.Contains(' ') ? Text(rest) : null, true);
                case "pick": return Pick(Number(rest).Item, Text(rest));
                case "toggle": return Toggle(Number(rest).Item);
                case "back": return Back();
                case "menu":
                    if (!(App.MainPage is FlyoutPage flyout))
                        return "this page has no menu";
                    flyout.IsPresented = !flyout.IsPresented;
                    return null;
                case "answer": return Answer(rest);
                case "scroll": screen.Scroll(rest == "up" ? -1 : 1); return null;
                case "scan":
                    var scanner = ZXingScannerView.ActiveScanner;
                    if (scanner == null)
                        return "no camera scanner is open";
                    // The camera delivers results on its own thread.
                    return Task.Run(() => scanner.SimulateScan(rest)).Result ? null : "the scanner ignored it (not scanning or not analyzing)";
                case "say": return Speech.Hear(rest) ? null : "the microphone is not listening";
                case "finger": return Fingerprint.Touch(rest == "ok") ? null : "no fingerprint prompt";
                case "locate":
                    var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                        return "locate LAT LON";
                    CrossGeolocator.DevicePosition = new Position(lat, lon);
                    return null;
                case "photo": return Photo(rest);
                case "offline": Connectivity.SetNetworkAccess(NetworkAccess.None); return null;
                case "online": Connectivity.SetNetworkAccess(NetworkAccess.Internet); return null;
                case "sleep": App.SendSleep(); return null;
                case "resume": App.SendResume(); return null;
                default: return "commands: " + Commands;
            }
        }

        Target Number(string rest)
        {
            var word = rest.Split(' ')[0];
            if (!int.TryParse(word, out var n) || n < 1 || n > Targets.Count)
                throw new PhoneException($"no number {word} on the screen");
            return Targets[n - 1];
        }

        static string Text(string rest) => rest.Contains(' ') ? rest.Substring(rest.IndexOf(' ') + 1) : "";

        string Tap(Target target)
        {
            var item = target.Item;
            switch (item)
            {
                case Button b: b.SendPressed(); b.SendReleased(); b.SendClicked(); break;
                case ImageButton b: b.SendPressed(); b.SendReleased(); b.SendClicked(); break;
                case MenuItem m: ((IMenuItemController)m).Activate(); break;
                case Span s: foreach (var g in s.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped((View)target.Owner); break;
                case Cell c when target.Owner is ListView list: list.NotifyRowTapped(target.Group, target.Index, c); break;
                case Cell c when target.Owner is TableView table: ((ITableViewController)table).Model.RowSelected(target.Group, target.Index); break;
                case Switch _: case CheckBox _: case SwitchCell _: return Toggle(item);
                case InputView v: Focus(v, true); break;
                case CardsView c: _ = (int)target.Extra > 0 ? c.MoveNext() : c.MovePrevious(); break;
                case WebView w: OpenLink(w, (string)target.Extra); break;
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        g.SendTapped(v);
                    break;
                case View v: return "nothing happens when " + v.GetType().Name + " is tapped";
                default:
                    if (target.Owner is SelectableItemsView items)
                    {
                        if (items.SelectionMode == SelectionMode.Multiple)
                        {
                            if (!items.SelectedItems.Remove(item))
                                items.SelectedItems.Add(item);
                        }
                        else
                            items.SelectedItem = item;
                    }
                    break;
            }
            return null;
        }

        void OpenLink(WebView web, string url)
        {
            var property = web.GetType().GetProperty("LinkClickOverride");
            if (property?.GetValue(web) is Action<string> overrideLink)
            {
                overrideLink(url);
                return;
            }
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
            web.SendNavigating(args);
            if (!args.Cancel)
            {
                web.Source = new UrlWebViewSource { Url = url };
                web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
            }
        }

        static void Focus(VisualElement view, bool focused) =>
            ((IVisualElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        string Type(object item, string text, bool enter)
        {
            if (!(item is InputView || item is EntryCell))
                throw new PhoneException("that is not a text field");
            if (item is VisualElement view)
                Focus(view, true);
            if (text != null)
            {
                switch (item)
                {
                    case InputView input: input.Text = text; break;
                    case EntryCell cell: cell.Text = text; break;
                }
            }
            if (enter)
            {
                switch (item)
                {
                    case Entry entry: entry.SendCompleted(); break;
                    case Editor editor: editor.SendCompleted(); break;
                    case SearchBar search: search.OnSearchButtonPressed(); break;
                    case EntryCell cell: cell.SendCompleted(); break;
                }
            }
            if (item is VisualElement field)
                Focus(field, false);
            return null;
        }

        string Pick(object item, string text)
        {
            switch (item)
            {
                case Picker picker:
                    var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase))
                        ?? picker.Items.FirstOrDefault(i => i?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
                    if (index < 0)
                        throw new PhoneException($"no option \"{text}\"");
                    Focus(picker, true);
                    picker.SelectedIndex = index;
                    Focus(picker, false);
                    return null;
                case DatePicker date when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day):
                    date.Date = day.Date;
                    return null;
                case TimePicker time when TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var at):
                    time.Time = at;
                    return null;
                case Stepper stepper when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value):
                    stepper.Value = value;
                    return null;
                case Slider slider when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value):
                    slider.Value = value;
                    return null;
                default:
                    throw new PhoneException("that is not a picker (or the value does not fit it)");
            }
        }

        string Toggle(object item)
        {
            switch (item)
            {
                case Switch s: s.IsToggled = !s.IsToggled; return null;
                case CheckBox c: c.IsChecked = !c.IsChecked; return null;
                case SwitchCell c: c.On = !c.On; return null;
                default: throw new PhoneException("that is not a switch or a check box");
            }
        }

        string Answer(string text)
        {
            if (SystemPrompt?.Kind == "permission")
            {
                if (text != "allow" && text != "deny")
                    return "answer allow or deny";
                Reply("permission", text);
                return null;
            }
            if (Alerts.Count == 0)
                return "no alert is open";
            var (_, args) = Alerts[Alerts.Count - 1];
            bool Is(string button) => button != null && string.Equals(button.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);
            switch (args)
            {
                case AlertArguments a:
                    if (!Is(a.Accept) && !Is(a.Cancel))
                        return "answer one of: " + string.Join(" | ", new[] { a.Accept, a.Cancel }.Where(b => b != null));
                    Alerts.RemoveAt(Alerts.Count - 1);
                    a.SetResult(Is(a.Accept));
                    break;
                case ActionSheetArguments s:
                    var choice = (s.Buttons ?? new string[0]).Concat(new[] { s.Destruction, s.Cancel }).FirstOrDefault(Is);
                    if (choice == null)
                        return "answer one of the choices";
                    Alerts.RemoveAt(Alerts.Count - 1);
                    s.SetResult(choice);
                    break;
                case PromptArguments p:
                    Alerts.RemoveAt(Alerts.Count - 1);
                    p.SetResult(Is(p.Cancel) ? null : text);
                    break;
            }
            return null;
        }

        string Back()
        {
            if (Reply(null, SystemPrompt?.Kind == "permission" ? "deny" : null))
                return null;
            if (Alerts.Count > 0)
            {
                var (_, args) = Alerts[Alerts.Count - 1];
                Alerts.RemoveAt(Alerts.Count - 1);
                switch (args)
                {
                    case AlertArguments a: a.SetResult(false); break;
                    case ActionSheetArguments s: s.SetResult(s.Cancel); break;
                    case PromptArguments p: p.SetResult(null); break;
                }
                return null;
            }
            if (Speech.Listening)
            {
                Speech.Cancel();
                return null;
            }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                _ = popup.SendBackButtonAsync();
                return null;
            }
            if (App.MainPage is FlyoutPage flyout && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return null;
            }
            var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null && !modal.SendBackButtonPressed())
            {
                _ = App.MainPage.Navigation.PopModalAsync();
                return null;
            }
            return App.MainPage.SendBackButtonPressed() ? null : "back on the first page: the app would close (ignored)";
        }

        string Photo(string file)
        {
            if (SystemPrompt?.Kind != "camera" && SystemPrompt?.Kind != "gallery")
                return "neither the camera nor the gallery is open";
            if (!File.Exists(file))
                return "no such file: " + file;
            Reply(null, Path.GetFullPath(file));
            return null;
        }
        #endregion

        public void Dispose()
        {
            if (Loop == null)
                return;
            Loop.Invoke(() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName));
            Loop.Invoke(() => MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName));
            Loop.Invoke(() => MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName));
            Loop.Dispose();
            lock (Gate)
                if (current == this)
                    current = null;
        }
    }
}
