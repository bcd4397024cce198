using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Speech;
using Android.Util;
using Plugin.CurrentActivity;
using SolriDex.Controls.Interface;
using SolriDex.Droid.Services;
using SolriDex.Models;
using SolriDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SolriDex.Droid
{
    /// <summary>
    /// The app's single activity. It starts the plug-ins and Xamarin.Forms, registers the platform
    /// services, hands unhandled exceptions to the last-resort reporter and loads the shared App,
    /// passing it the link that opened the app (null from the launcher).
    ///
    /// It stays one instance (SingleTop, and it handles configuration changes itself) because
    /// SpeechToTextService keeps the activity it was created with.
    /// </summary>
    [Activity(
        Label = "@string/app_name",
        Icon = "@drawable/icon",
        Theme = "@style/MainTheme",
        MainLauncher = true,
        LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    // Links to the site's pages that HomePage can open in the app (HomePage.HandlePathAndQuery).
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "https",
        DataHost = "www.store.example",
        DataPathPrefixes = new[]
        {
            "/mobile/_app",
            "/catsearch",
            "/products/search",
            "/ordertemplates",
            "/products/favorites",
            "/products/wishlists",
            "/myaccount/myaccount",
            "/itemdetail"
        })]
    public class MainActivity : FormsAppCompatActivity, IMessageSender
    {
        const string Tag = "SolriDex";

        /// <summary>
        /// The process-wide exception hooks are added once, however often the activity is created.
        /// </summary>
        static bool _exceptionHandlersAdded;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The layout holding @+id/toolbar, which ToolbarItemBadgeService looks up.
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            // Plug-ins first: SpeechToTextService and ToolbarItemBadgeService read the current
            // activity, Essentials' Connectivity is read while App is built.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Acr.UserDialogs.UserDialogs.Init(this);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            PanCardView.Droid.CardsViewRenderer.Preserve();

            RegisterServices();
            AddExceptionHandlers();

            // In Xamarin.Forms units (dp), as the shared pages size themselves with them.
            var metrics = Resources.DisplayMetrics;
            App.ScreenWidth = (int)(metrics.WidthPixels / metrics.Density);
            App.ScreenHeight = (int)(metrics.HeightPixels / metrics.Density);

            LoadApplication(new App(Intent?.DataString));
        }

        /// <summary>
        /// Every platform service the shared code resolves with DependencyService.Get. Each is
        /// created at its first Get and kept until a later OnCreate registers it again, so a new
        /// activity also gets a new SpeechToTextService holding it.
        /// </summary>
        static void RegisterServices()
        {
            DependencyService.Register<IVersions, VersionsService>();
            DependencyService.Register<ILocalAuth, LocalAuthService>();
            DependencyService.Register<IClipboard, ClipboardService>();
            DependencyService.Register<IFirebaseAnalytics, FirebaseAnalyticsService>();
            DependencyService.Register<ISettingsService, SettingsService>();
            DependencyService.Register<IMessage, MessageService>();
            DependencyService.Register<IHttpMessageHandlerService, HttpMessageHandlerService>();
            DependencyService.Register<IMediaService, MediaService>();
            DependencyService.Register<ISpeechToText, SpeechToTextService>();
            DependencyService.Register<IToolbarItemBadgeService, ToolbarItemBadgeService>();
        }

        /// <summary>
        /// Unhandled exceptions go to the last-resort reporter. Added after Forms.Init and the
        /// services, which the reporter reads (Device.RuntimePlatform, IVersions).
        /// </summary>
        static void AddExceptionHandlers()
        {
            if (_exceptionHandlersAdded)
            {
                return;
            }
            _exceptionHandlersAdded = true;

            // Java-side and UI-thread exceptions; the app still ends afterwards.
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) => Report(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Report(e.ExceptionObject as Exception);
            // A faulted task nobody awaited; it is marked observed so it is only reported.
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                Report(e.Exception);
                e.SetObserved();
            };
        }

        static void Report(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            Log.Error(Tag, $"unhandled exception: {ex}");
            UnhandledExceptionSender.ApiExceptionHandler.SendException(ex);
        }

        /// <summary>
        /// A link opened while the app runs. HomePage handles it at its next refresh.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            if (Uri.TryCreate(intent?.DataString, UriKind.Absolute, out var referrer))
            {
                App.ReferrerURI = referrer;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials answers its own requests and those of ZXing's scanner and Plugin.Media;
            // Plugin.Permissions answers SearchBarView's and SpeechRecognitionHelper's.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// The speech recognizer's answer (SpeechToTextService.VOICE) is sent to
        /// SpeechRecognitionHelper: the recognised text as STT and then FINAL, or CANCELED.
        /// The sender type must be IMessageSender, the type the helper subscribes with.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode != SpeechToTextService.VOICE)
            {
                return;
            }

            if (resultCode == Result.Ok)
            {
                var matches = data?.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
                // STT always comes first, so FINAL never completes with an earlier phrase; no
                // match sends "", which the search bar answers with "couldn't hear anything".
                var text = matches != null && matches.Count > 0 ? matches[0] : string.Empty;

                MessagingCenter.Send<IMessageSender, string>(this, SpeechToTextConstants.STT, text);
                MessagingCenter.Send<IMessageSender>(this, SpeechToTextConstants.FINAL);
            }
            else
            {
                MessagingCenter.Send<IMessageSender>(this, SpeechToTextConstants.CANCELED);
            }
        }

        /// <summary>
        /// Back closes the top popup first (and lets popups refuse it); without popups the
        /// pages handle it as usual.
        /// </summary>
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
