using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// WebView that grows to the height of its page, up to MaxHeight, and can hand link taps to
    /// the app instead of following them. The Android renderer does both itself and also reads
    /// TransparentBackground; on other platforms the Navigating and Navigated events below do it.
    /// </summary>
    public class AutoSizingWebView : WebView
    {
        public static readonly BindableProperty TransparentBackgroundProperty = BindableProperty.Create(
            propertyName: nameof(TransparentBackground),
            returnType: typeof(bool),
            declaringType: typeof(AutoSizingWebView),
            defaultValue: false);

        /// <summary>
        /// When true the native view is drawn without a background of its own.
        /// </summary>
        public bool TransparentBackground
        {
            get { return (bool)GetValue(TransparentBackgroundProperty); }
            set { SetValue(TransparentBackgroundProperty, value); }
        }

        /// <summary>
        /// When set, a link tap calls this with the link's URL and the view stays on its page.
        /// </summary>
        public Action<string> LinkClickOverride { get; set; }

        /// <summary>
        /// Largest height the view grows to; 0 or less means no limit.
        /// </summary>
        public int MaxHeight { get; set; }

        /// <summary>
        /// True keeps the height the layout gives the view.
        /// </summary>
        public bool DisableAutoSizing { get; set; }

        /// <summary>
        /// Navigations before the page has loaded, such as the load of Source itself and its
        /// redirects, are not link taps.
        /// </summary>
        private bool PageLoaded { get; set; }

        public AutoSizingWebView()
        {
            Navigating += AutoSizingWebView_Navigating;
            Navigated += AutoSizingWebView_Navigated;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == SourceProperty.PropertyName)
            {
                PageLoaded = false;
            }
        }

        private void AutoSizingWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (PageLoaded && LinkClickOverride != null)
            {
                e.Cancel = true;
                LinkClickOverride.Invoke(e.Url);
            }
        }

        private async void AutoSizingWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            PageLoaded = true;

            if (!DisableAutoSizing && e.Result == WebNavigationResult.Success)
            {
                var result = await EvaluateJavaScriptAsync("document.body.scrollHeight");

                if (double.TryParse(result, NumberStyles.Float, CultureInfo.InvariantCulture, out double height) && height > 0)
                {
                    HeightRequest = MaxHeight > 0 ? Math.Min(height, MaxHeight) : height;
                }
            }
        }
    }
}
