using Android.Widget;
using SolriDex.Controls.Interface;
using Xamarin.Essentials;

namespace SolriDex.Droid.Services
{
    /// <summary>
    /// Native toasts. They are shown on the main thread whatever thread calls, since a toast
    /// cannot be made on a thread without a looper.
    /// </summary>
    public class MessageService : IMessage
    {
        public void LongAlert(string message)
        {
            Show(message, ToastLength.Long);
        }

        public void ShortAlert(string message)
        {
            Show(message, ToastLength.Short);
        }

        void Show(string message, ToastLength length)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(Android.App.Application.Context, message ?? string.Empty, length).Show();
            });
        }
    }
}
