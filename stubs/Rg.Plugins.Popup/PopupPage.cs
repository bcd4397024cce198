// Stand-in for the Rg.Plugins.Popup library (not served by NuGet here): PopupPage, a ContentPage
// shown over the current page by PopupNavigation. The host (phone) simulates taps on the dimmed
// background with SendBackgroundClickAsync and the Android back key with SendBackButtonAsync.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(
            nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        // Optional; run by PopupNavigation when a push or removal is animated.
        public IPopupAnimation Animation { get; set; }

        public event EventHandler BackgroundClicked;

        protected virtual void OnAppearingAnimationBegin() { }

        protected virtual void OnAppearingAnimationEnd() { }

        protected virtual void OnDisappearingAnimationBegin() { }

        protected virtual void OnDisappearingAnimationEnd() { }

        // Returning true closes the popup (when CloseWhenBackgroundIsClicked is also true).
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        // Page's own implementation would pop the application's modal stack; a popup is not on it.
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        bool IsOnPopupStack => PopupNavigation.Instance.PopupStack.Contains(this);

        // Host hook: a tap on the background around the content. Returns true when the popup closed.
        public async Task<bool> SendBackgroundClickAsync()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            var close = OnBackgroundClicked() && CloseWhenBackgroundIsClicked;
            if (close && IsOnPopupStack)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
                return true;
            }
            return false;
        }

        // Host hook: the Android back key while this popup is on top. The popup closes unless
        // OnBackButtonPressed returns true. Returns true when the popup closed.
        public async Task<bool> SendBackButtonAsync()
        {
            if (SendBackButtonPressed())
                return false;
            if (IsOnPopupStack)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
                return true;
            }
            return false;
        }

        internal void RaiseAppearingAnimationBegin() => OnAppearingAnimationBegin();

        internal void RaiseAppearingAnimationEnd() => OnAppearingAnimationEnd();

        internal void RaiseDisappearingAnimationBegin() => OnDisappearingAnimationBegin();

        internal void RaiseDisappearingAnimationEnd() => OnDisappearingAnimationEnd();
    }
}
