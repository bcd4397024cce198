/*
 * Turns AlertDialogBase into a dialog that background taps and the back button cannot dismiss, so
 * neither action completes PageClosedTask.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomAlertDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class LockedAlertDialogBase : AlertDialogBase
    {
        public LockedAlertDialogBase(View contentBody) : base(contentBody)
        {
            CloseWhenBackgroundIsClicked = false;
        }
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
