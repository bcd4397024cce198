using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomAlertDialogs
{
    /// <summary>
    /// Alert dialog whose PageClosedTask carries the typed input; back or outside taps complete it
    /// with the default value of T.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class InputDialogBase<T> : AlertDialogBase
    {
        public new TaskCompletionSource<T> PageClosedTaskCompletionSource { get; set; }
        public new Task<T> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public InputDialogBase(View contentBody) : base(contentBody)
        {
            PageClosedTaskCompletionSource = new TaskCompletionSource<T>();
        }

        protected override bool OnBackButtonPressed()
        {
            PageClosedTaskCompletionSource.TrySetResult(default(T));
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            PageClosedTaskCompletionSource.TrySetResult(default(T));
            return base.OnBackgroundClicked();
        }
    }
}
