// Stand-in for the Android phone: starts SolriDex as the Android head does (MainActivity) on a
// headless Xamarin.Forms platform, plays the renderers' part in the page life cycle and alerts,
// and waits for the app to be idle before it shows the screen. Tests drive it in-process:
// new Phone(dataDir), Start(deepLink), Do(command), the device hooks; Dispose at the end.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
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

namespace Phone
{
    public sealed partial class Phone : IDisposable
    {
        static readonly object Gate = new object();
        static Phone current;
        readonly List<string> lines = new List<string>();
        readonly ConditionalWeakTable<Element, object> hooked = new ConditionalWeakTable<Element, object>();
        readonly Screen screen;
        List<Page> shown = new List<Page>();

        /// <summary>The phone keeps its data (properties, SQLite, secure storage, pictures) in
        /// dataDir: by default $PHONE_DATA, else stubs/Phone/data.</summary>
        public Phone(string dataDir = null)
        {
            var env = Environment.GetEnvironmentVariable("PHONE_DATA");
            DataDir = Path.GetFullPath(dataDir ?? (string.IsNullOrEmpty(env) ? Path.Combine(SourceDir(), "data") : env));
            screen = new Screen(this);
            Fingerprint = new LocalAuth(this);
        }

        static string SourceDir([CallerFilePath] string path = "") => Path.GetDirectoryName(path);

        public string DataDir { get; }
        public MainLoop Loop { get; private set; }
        public Application App { get; private set; }
        /// <summary>How long the app must stay quiet (main loop, HTTP) before the screen is drawn.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(250);
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>Rows a list shows at once; `scroll` moves by as many.</summary>
        public int ListRows { get => screen.ListRows; set => screen.ListRows = value; }
        public string AppVersion { get; set; } = "2020.1.5";
        public string PackageName { get; set; } = "com.solridex.app";
        /// <summary>TouchId: a fingerprint is enrolled; None or Passcode: there is none.</summary>
        public LocalAuthHelper.LocalAuthType LocalAuthType { get; set; } = LocalAuthHelper.LocalAuthType.TouchId;
        public string ClipboardText { get; set; }
        public List<Uri> Opened { get; } = new List<Uri>();
        public List<Exception> Crashes { get; } = new List<Exception>();
        /// <summary>Every line printed apart from screens: toasts, opened links, clipboard, analytics, crashes.</summary>
        public List<string> Log { get; } = new List<string>();
        /// <summary>Raised with each such line as it happens (on any thread).</summary>
        public event Action<string> Output;
        /// <summary>Open alerts, action sheets and prompts, oldest first; `answer` resolves the last.</summary>
        public List<(Page Page, object Args)> Alerts { get; } = new List<(Page, object)>();
        /// <summary>The numbered targets of the last screen; Targets[0] is number 1.</summary>
        public IReadOnlyList<Target> Targets => screen.Targets;
        /// <summary>A system screen over the app: a permission prompt ("permission": answer allow|deny),
        /// the camera or the gallery ("camera", "gallery": photo FILE); back cancels.</summary>
        public (string Kind, string Text, TaskCompletionSource<string> Answer)? SystemPrompt { get; private set; }
        public bool Listening => Speech.Listening;
        public bool FingerprintWaiting => Fingerprint.Waiting;
        public string Badge(ToolbarItem item) => Badges.Get(item);
        internal SpeechToText Speech { get; } = new SpeechToText();
        internal LocalAuth Fingerprint { get; }
        internal ToolbarBadges Badges { get; } = new ToolbarBadges();

        public void Print(string line)
        {
            lock (lines)
            {
                lines.Add(line);
                Log.Add(line);
            }
            Output?.Invoke(line);
        }

        /// <summary>Starts the app as MainActivity does, with the deep link (or null), online or not,
        /// and returns the first screen.</summary>
        public string Start(string deepLink = null, bool online = true)
        {
            if (typeof(Connectivity).GetMethod(nameof(Connectivity.SetNetworkAccess)) == null)
                throw new InvalidOperationException("Xamarin.Essentials is the package's reference assembly: exclude its assets (ExcludeAssets=\"all\") so the stand-in is used.");
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            Environment.SetEnvironmentVariable("PHONE_DATA", DataDir);
            Environment.SetEnvironmentVariable("HOME", DataDir);
            _ = HttpWatch.Instance;
            lock (Gate)
            {
                if (current == null)
                {
                    // An exception no thread handles would close the app; the phone reports it and goes on.
                    try { ExceptionHandling.SetUnhandledExceptionHandler(e => { current?.Crash(e, "crash"); return current != null; }); }
                    catch (InvalidOperationException) { AppDomain.CurrentDomain.UnhandledException += (s, e) => current?.Crash(e.ExceptionObject as Exception, "crash"); }
                    TaskScheduler.UnobservedTaskException += (s, e) =>
                    {
                        current?.Crash(e.Exception, "unobserved");
                        e.SetObserved();
                    };
                }
                current = this;
            }
            // The phone's language: US English (prices in dollars, dates month first).
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            Loop = new MainLoop { Crashed = e => Crash(e, "crash"), AfterEach = Sync };
            PopupNavigation.SetInstance(null);
            // A new app process: no chat service, chat popup or missed messages from an earlier phone.
            SolriDex.App.ChatService = null;
            SolriDex.App.PurgeChatPopup();
            SolriDex.App.MissedChatMessages = 0;
            Loop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(Loop, uri => { Opened.Add(uri); Print("opened: " + uri); }, DataDir);
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(Path.Combine(DataDir, "properties.xml")));
                var services = new DeviceServices(this);
                DependencyService.RegisterSingleton<IVersions>(services);
                DependencyService.RegisterSingleton<IClipboard>(services);
                DependencyService.RegisterSingleton<IFirebaseAnalytics>(services);
                DependencyService.RegisterSingleton<ISettingsService>(services);
                DependencyService.RegisterSingleton<IMessage>(services);
                DependencyService.RegisterSingleton<IHttpMessageHandlerService>(services);
                DependencyService.RegisterSingleton<ILocalAuth>(Fingerprint);
                DependencyService.RegisterSingleton<IMediaService>(new MediaService());
                DependencyService.RegisterSingleton<ISpeechToText>(Speech);
                DependencyService.RegisterSingleton<IToolbarItemBadgeService>(Badges);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Alerts.Add((page, args)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Alerts.Add((page, args)));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Alerts.Add((page, args)));
                SetNetwork(online ? NetworkAccess.Internet : NetworkAccess.None);
                foreach (var permission in new[] { Permission.Camera, Permission.Microphone, Permission.Speech })
                    CrossPermissions.SetStatus(permission, PermissionStatus.Unknown);
                CrossPermissions.PromptHandler = async permission =>
                    await Ask("permission", $"allow SolriDex to use the {permission.ToString().ToLowerInvariant()}? answer allow | deny") == "allow"
                        ? PermissionStatus.Granted : PermissionStatus.Denied;
                // A new phone has no location fix yet; its geocoder answers from the gazetteer.
                CrossGeolocator.DevicePosition = CrossGeolocator.LastKnownPosition = null;
                CrossGeolocator.AddressLookup = Geocoder.Lookup;
                CrossMedia.PhotoPathProvider = camera => Ask(camera ? "camera" : "gallery", (camera ? "camera open" : "photo gallery") + ": photo FILE, or back");
                // A new phone is a new process: the offline queue's static copy and table helper
                // start empty, so they read this phone's database.
                foreach (var field in new[] { "_queuedActionsStore", "<_QueuedActions>k__BackingField", nameof(OfflineQueueHelper.QueueChanged) })
                    typeof(OfflineQueueHelper).GetField(field, BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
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

        /// <summary>What the head does with an unhandled exception: report it to 002. Its async
        /// work runs where its own failure can't come back here.</summary>
        void Crash(Exception e, string kind)
        {
            if (e == null)
                return;
            Crashes.Add(e);
            var inner = e;
            while ((inner is TargetInvocationException || inner is TypeInitializationException || inner is AggregateException) && inner.InnerException != null)
                inner = inner.InnerException;
            Print($"{kind}: {inner.GetType().Name}: {inner.Message}");
            File.AppendAllText(Path.Combine(DataDir, "crashes.log"), $"{DateTime.Now:O} {kind}: {e}\n\n");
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
        public Page CurrentPage => ShownPages(false).LastOrDefault();

        /// <summary>After every main-loop step: Appearing and Disappearing as the renderers send them,
        /// and IsPlatformEnabled on the pages shown, so their alerts come out.</summary>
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
                gone.ForEach(p =>
                {
                    Unfocus(p);
                    p.SendDisappearing();
                });
                foreach (var page in come)
                {
                    Enable(page);
                    page.SendAppearing();
                }
            }
        }

        /// <summary>Android takes the focus from the fields of a page that leaves the screen.</summary>
        static void Unfocus(Page page)
        {
            foreach (var view in Tree(page).OfType<VisualElement>().Where(v => v.IsFocused).ToList())
                Focus(view, false);
        }

        void Enable(Page page)
        {
            if (page == null || page.IsPlatformEnabled)
                return;
            page.IsPlatformEnabled = true;
            Tree(page).ToList().ForEach(Hook);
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
                list.ScrollToRequested += (s, e) => screen.ScrollTo(list, ((ITemplatedItemsListScrollToRequestedEventArgs)e).Item, e.Position);
        }

        /// <summary>The element and all its logical descendants.</summary>
        static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.ToList().SelectMany(Tree));

        /// <summary>Waits until the app is idle and returns the lines printed meanwhile and the screen.</summary>
        public string Show(string message = null)
        {
            string text = null;
            for (var round = 0; round < 3; round++)
            {
                var idle = WaitIdle();
                text = (idle ? "" : "(still busy)\n") + Loop.Invoke(screen.Draw);
                // Rows that came into view may have set the app to work (loading the next page).
                if (!screen.Stirred)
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
            return result.Append(text).ToString();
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

        public void Dispose()
        {
            if (Loop == null)
                return;
            Loop.Invoke(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            });
            Loop.Dispose();
            lock (Gate)
                if (current == this)
                    current = null;
        }
    }
}
