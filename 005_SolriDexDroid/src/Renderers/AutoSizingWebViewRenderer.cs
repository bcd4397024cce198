/*
 * Renders an AutoSizingWebView on Android. When the element is first attached, the renderer
 * installs a nested web client and applies the background. After each page load, that client sets
 * the Forms element's HeightRequest to the page's content height, capped by MaxHeight. When
 * LinkClickOverride is set, the client hands link navigation to it. The client reads the element
 * through the renderer's field, so it uses whichever element the renderer currently holds.
 */
using SolriDex.Controls.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.Threading.Tasks;
using System;
using Android.Webkit;
using Android.Content;
using System.ComponentModel;
using Android.Graphics;
using SolriDex.Droid.Renderers;

[assembly: ExportRenderer(typeof(AutoSizingWebView), typeof(AutoSizingWebViewRenderer))]

namespace SolriDex.Droid.Renderers
{
    public class AutoSizingWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Each renderer's own element; its client reads it through the renderer, so with several
        /// web views each client sizes and routes links for its own.
        /// </summary>
        AutoSizingWebView _xwebView;
        Android.Webkit.WebView _webView;

        public AutoSizingWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            _xwebView = e.NewElement as AutoSizingWebView;
            _webView = Control;

            // The client and the initial background are set only on the first attach. When the
            // element is replaced, the existing client stays and reads the new element through the
            // renderer.
            if (e.OldElement == null)
            {
                _webView.SetWebViewClient(new AutoSizingWebViewClient(this));
                UpdateTransparancy();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == AutoSizingWebView.TransparentBackgroundProperty.PropertyName)
            {
                UpdateTransparancy();
            }
        }

        /// <summary>
        /// When TransparentBackground is false, the element's own BackgroundColor is converted and
        /// applied.
        /// </summary>
        void UpdateTransparancy()
        {
            if (_xwebView.TransparentBackground)
            {
                _webView.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            else
            {
                _webView.SetBackgroundColor(_xwebView.BackgroundColor.ToAndroid());
            }
        }

        class AutoSizingWebViewClient : WebViewClient
        {
            readonly AutoSizingWebViewRenderer _renderer;

            AutoSizingWebView _xwebView => _renderer._xwebView;

            public AutoSizingWebViewClient(AutoSizingWebViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override async void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                // Wait for WebView Refresh!
                // Up to 10 attempts with a delay of 100ms each, while the content height is still zero.
                if (_xwebView != null)
                {
                    if (!_xwebView.DisableAutoSizing)
                    {
                        // The post-decrement check allows at most 10 delays, about one second,
                        // before giving up. When DisableAutoSizing is true there is no wait, but
                        // the height is still set from whatever ContentHeight is.
                        var counter = 10;
                        while (view.ContentHeight == 0 && counter-- > 0)
                        {
                            await Task.Delay(100);
                        }
                    }

                    // A MaxHeight of zero or less means no cap. For example, ContentHeight 800
                    // with MaxHeight 500 gives 500, and with MaxHeight 0 it gives min(800, 800) =
                    // 800.
                    _xwebView.HeightRequest = Math.Min(view.ContentHeight, _xwebView.MaxHeight > 0d ? _xwebView.MaxHeight : view.ContentHeight);
                }
                
                base.OnPageFinished(view, url);
                // Again wait for a nice webview refresh and than resize it again!
                await Task.Delay(200);
                // This second pass is outside the null check above, and any exception it throws is
                // swallowed.
                try
                {
                    _xwebView.HeightRequest = Math.Min(view.ContentHeight, _xwebView.MaxHeight > 0d ? _xwebView.MaxHeight : view.ContentHeight);
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Returning true stops the WebView from loading the URL itself and passes it to
            /// LinkClickOverride instead. Returning false lets the WebView navigate normally.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                if (_xwebView.LinkClickOverride != null)
                {
                    _xwebView.LinkClickOverride.Invoke(request.Url.ToString());

                    return true;
                }

                return false;
            }
        }
    }
}
