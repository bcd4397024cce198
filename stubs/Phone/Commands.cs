// Stand-in for the Android phone: the user's hands. Each command does on the main thread what a
// touch, the keyboard, the back key or a device sensor would do through the Android renderers.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PanCardView;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public sealed partial class Phone
    {
        public const string Commands = "tap N, type N TEXT, enter N [TEXT], pick N TEXT, toggle N, back, menu, answer TEXT, scroll [up], "
            + "show, wait S, scan TEXT, say TEXT, photo FILE, finger ok|fail, locate LAT LON, offline, online, sleep, resume, quit";

        sealed class PhoneException : Exception
        {
            public PhoneException(string message) : base(message) { }
        }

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
                    catch (PhoneException e) { return e.Message; }
                    catch (Exception e)
                    {
                        Crash(e, "crash");
                        return null;
                    }
                });
            return Show(message);
        }

        /// <summary>Offline, new connections fail as they would with no network (through a proxy
        /// that refuses them); then the app hears of the change.</summary>
        public static void SetNetwork(NetworkAccess access)
        {
            // Only HttpClient requests that use the default proxy are refused while offline; a
            // handler given its own proxy or with UseProxy turned off, and connections already
            // open, still reach the network, unlike a phone that has no network at all.
            HttpClient.DefaultProxy = access == NetworkAccess.Internet ? new WebProxy() : new WebProxy("http://127.0.0.1:9");
            Connectivity.SetNetworkAccess(access);
        }

        static double Number(string word) =>
            double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : throw new PhoneException($"\"{word}\" is not a number");

        string Act(string verb, string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var text = rest.Contains(' ') ? rest.Substring(rest.IndexOf(' ') + 1) : "";
            switch (verb)
            {
                case "tap": return Tap(Target(words));
                case "type": return Type(Target(words).Item, text, false);
                case "enter": return Type(Target(words).Item, words.Length > 1 ? text : null, true);
                case "pick": return Pick(Target(words).Item, text);
                case "toggle": return Toggle(Target(words).Item);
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
                    // The camera delivers its results on a thread of its own.
                    return Task.Run(() => scanner.SimulateScan(rest)).Result ? null : "the scanner ignored it (not scanning or not analyzing)";
                case "say": return Speech.Hear(rest) ? null : "the microphone is not listening";
                case "finger": return Fingerprint.Touch(rest == "ok") ? null : "no fingerprint request";
                case "locate":
                    if (words.Length != 2)
                        return "locate LAT LON";
                    CrossGeolocator.DevicePosition = new Position(Number(words[0]), Number(words[1]));
                    return null;
                case "photo":
                    if (SystemPrompt?.Kind != "camera" && SystemPrompt?.Kind != "gallery")
                        return "neither the camera nor the gallery is open";
                    if (!File.Exists(rest))
                        return "no such file: " + rest;
                    Reply(null, Path.GetFullPath(rest));
                    return null;
                case "offline": SetNetwork(NetworkAccess.None); return null;
                case "online": SetNetwork(NetworkAccess.Internet); return null;
                case "sleep": App.SendSleep(); return null;
                case "resume": App.SendResume(); return null;
                default: return "commands: " + Commands;
            }
        }

        Target Target(string[] words)
        {
            if (words.Length == 0 || !int.TryParse(words[0], out var n) || n < 1 || n > Targets.Count)
                throw new PhoneException($"no number {words.FirstOrDefault()} on the screen");
            return Targets[n - 1];
        }

        string Tap(Target target)
        {
            var item = target.Item;
            switch (item)
            {
                case Button b: b.SendPressed(); b.SendReleased(); b.SendClicked(); break;
                case MenuItem m: ((IMenuItemController)m).Activate(); break;
                case Span s: s.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped((View)target.Owner)); break;
                case Cell c: ((ListView)target.Owner).NotifyRowTapped((int)target.Extra, target.Index, c); break;
                case Switch _: case CheckBox _: return Toggle(item);
                case InputView v: Focus(v, true); break;
                case CardsView c: _ = (SwipeDirection)target.Extra == SwipeDirection.Left ? c.MoveNext() : c.MovePrevious(); break;
                case View v when target.Extra is SwipeDirection d:
                    v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => g.Direction == d).ToList().ForEach(g => g.SendSwiped(v, d));
                    break;
                case WebView w: OpenLink(w, (string)target.Extra); break;
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped(v));
                    break;
                case View v: return "nothing happens when " + v.GetType().Name + " is tapped";
            }
            return null;
        }

        /// <summary>A link in a web view: AutoSizingWebView's renderer hands it to LinkClickOverride,
        /// a plain WebView navigates.</summary>
        static void OpenLink(WebView web, string url)
        {
            if (web.GetType().GetProperty("LinkClickOverride")?.GetValue(web) is Action<string> overrideLink)
            {
                overrideLink(url);
                return;
            }
            // A plain WebView loads nothing here: once Navigating is not canceled, Navigated
            // reports Success at once for any url, where a real page load could fail or take time.
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
            web.SendNavigating(args);
            if (args.Cancel)
                return;
            web.Source = new UrlWebViewSource { Url = url };
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
        }

        static void Focus(VisualElement view, bool focused) =>
            ((IVisualElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        /// <summary>`type` focuses the field, types and leaves it; `enter` also presses the keyboard's action key.</summary>
        static string Type(object item, string text, bool enter)
        {
            if (!(item is InputView field))
                throw new PhoneException("that is not a text field");
            Focus(field, true);
            if (text != null)
                field.Text = text;
            if (enter && field is Entry entry)
                entry.SendCompleted();
            else if (enter && field is Editor editor)
                editor.SendCompleted();
            Focus(field, false);
            return null;
        }

        static string Pick(object item, string text)
        {
            switch (item)
            {
                case Picker picker:
                    var option = picker.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase))
                        ?? picker.Items.FirstOrDefault(i => i?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                        ?? throw new PhoneException($"no option \"{text}\"");
                    Focus(picker, true);
                    picker.SelectedIndex = picker.Items.IndexOf(option);
                    Focus(picker, false);
                    return null;
                // Unlike the Picker case, the date is set without focusing the control, so no
                // Focused or Unfocused event fires around the change.
                case DatePicker date when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day):
                    date.Date = day.Date;
                    return null;
                default: throw new PhoneException("that is not a picker");
            }
        }

        static string Toggle(object item)
        {
            // IsEnabled is not checked, so a disabled switch or check box still flips here, which
            // a real touch could not do.
            switch (item)
            {
                case Switch s: s.IsToggled = !s.IsToggled; return null;
                case CheckBox c: c.IsChecked = !c.IsChecked; return null;
                default: throw new PhoneException("that is not a switch or a check box");
            }
        }

        string Answer(string text)
        {
            if (SystemPrompt?.Kind == "permission")
                return text == "allow" || text == "deny" ? Done(Reply("permission", text)) : "answer allow or deny";
            if (Alerts.Count == 0)
                return "no alert is open";
            bool Is(string button) => button != null && string.Equals(button.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);
            switch (Alerts[Alerts.Count - 1].Args)
            {
                case AlertArguments a when Is(a.Accept) || Is(a.Cancel): return Close(() => a.SetResult(Is(a.Accept)));
                case AlertArguments a: return "answer " + string.Join(" or ", new[] { a.Accept, a.Cancel }.Where(b => b != null));
                case ActionSheetArguments s:
                    var choice = (s.Buttons ?? new string[0]).Concat(new[] { s.Destruction, s.Cancel }).FirstOrDefault(Is);
                    return choice == null ? "answer one of the choices" : Close(() => s.SetResult(choice));
                // The answer stands for both the typed text and the button pressed: any text but
                // the Cancel label is returned as entered, so the Cancel label itself can never be
                // given as a value, unlike a real dialog with a separate field and buttons.
                case PromptArguments p: return Close(() => p.SetResult(Is(p.Cancel) ? null : text));
                default: return null;
            }
        }

        static string Done(bool _) => null;

        string Close(Action answer)
        {
            Alerts.RemoveAt(Alerts.Count - 1);
            answer();
            return null;
        }

        /// <summary>The back key: it closes the topmost thing (system screen, alert, recognizer,
        /// popup, menu, modal page) or goes back a page.</summary>
        string Back()
        {
            if (Reply(null, SystemPrompt?.Kind == "permission" ? "deny" : null))
                return null;
            if (Alerts.Count > 0)
            {
                var args = Alerts[Alerts.Count - 1].Args;
                return Close(() => { (args as AlertArguments)?.SetResult(false); (args as ActionSheetArguments)?.SetResult(null); (args as PromptArguments)?.SetResult(null); });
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
    }
}
