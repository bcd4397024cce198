/*
 * Shows a supplied view as a popup over a translucent black backdrop and lets callers await
 * PageClosedTask to learn how it ended. Back presses and permitted background taps complete that
 * task with false, and TrySetResult ignores later results, so the first outcome stands.
 */
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomAlertDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AlertDialogBase : PopupPage
    {
        public TaskCompletionSource<bool> PageClosedTaskCompletionSource { get; set; }
        /// <summary>
        /// Reads the current source, so a source swapped in through the public setter changes which
        /// task callers get.
        /// </summary>
        public Task<bool> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public AlertDialogBase(View contentBody)
        {
            Content = contentBody;
            PageClosedTaskCompletionSource = new TaskCompletionSource<bool>();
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
            // Subclasses that set this false, such as LockedAlertDialogBase, leave the task
            // pending on background taps.
            if (CloseWhenBackgroundIsClicked)
            {
                PageClosedTaskCompletionSource.TrySetResult(false);
            }
            return base.OnBackgroundClicked();
        }
    }
}
