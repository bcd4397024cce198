/*
 * Works like AlertDialogBase but as a separate popup page: it shows a supplied view over a
 * translucent backdrop and exposes PageClosedTask for callers to await. Back presses and
 * background taps both complete the task with false, and once completed it keeps its first result.
 */
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomAlertDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class ConfirmDialogBase : PopupPage
    {
        public TaskCompletionSource<bool> PageClosedTaskCompletionSource { get; set; }
        public Task<bool> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public ConfirmDialogBase(View contentBody)
        {
            Content = contentBody;
            PageClosedTaskCompletionSource = new TaskCompletionSource<bool>();
            // Alpha 0.4 makes the black backdrop 40% opaque, so the page beneath stays visible.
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
            if (PageClosedTaskCompletionSource.TrySetResult(false))
            {
                PageClosedTaskCompletionSource.TrySetResult(false);
            }
            return base.OnBackButtonPressed();
        }
        protected override bool OnBackgroundClicked()
        {
            // Unlike AlertDialogBase, this completes the task without checking
            // CloseWhenBackgroundIsClicked.
            if (PageClosedTaskCompletionSource.TrySetResult(false))
            {
                PageClosedTaskCompletionSource.TrySetResult(false);
            }
            return base.OnBackgroundClicked();
        }
    }
}
