/*
 * Shows a supplied view as a popup over a translucent black backdrop that tapping the background
 * or pressing back cannot dismiss. It has no completion task, so callers get no awaitable close
 * result.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomAlertDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class LockedDialogBase : PopupPage
    {
        public LockedDialogBase(View contentBody)
        {
            Content = contentBody;
            CloseWhenBackgroundIsClicked = false;
            BackgroundColor = new Color(0, 0, 0, .4);
        }

        protected override void OnAppearingAnimationEnd()
        {
            Content.FadeTo(1, 250);
        }

        protected override void OnAppearingAnimationBegin()
        {
            Content.FadeTo(1, 250);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }
    }
}
