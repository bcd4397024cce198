/*
 * Shows the pin passed to the constructor on a password-reset confirmation page; tapping its grid
 * once copies that pin to the clipboard and shows a short toast.
 */
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordResponsePage : FirebaseContentPage
    {
        public ForgotPasswordResponsePage(string pin)
        {
            Title = "Reset Email Sent";
            ToolbarHelper.Initialize(this, false, false);
            InitializeComponent();

            // PinLabel is created by InitializeComponent, so this assignment must come after that
            // call.
            PinLabel.Text = pin;

            //Copy to clipboard when tapped
            PinGrid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // Copies the captured constructor argument, not the label's current text.
                    ClipboardHelper.CopyToClipboard(pin);
                    MessageHelper.ShortToast("Copied to clipboard");
                })
            });
        }
    }

}
