/*
 * Wraps a platform speech-to-text service in one awaitable call that returns the recognized
 * phrase. ListenUntilPause goes through a lazily created single instance, which makes a fresh
 * TaskCompletionSource, resets the phrase, opens a popup on iOS and starts the service. The
 * instance's MessagingCenter subscriptions then drive that task. "STT" messages update the current
 * phrase and popup text, "FINAL" completes the task with the last phrase, and "CANCELED" completes
 * it with CANCELED_TEXT. CheckOrRequestAccess separately checks and requests speech and microphone
 * permissions.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;
using SolriDex.Services;
using SolriDex.Views;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public class SpeechRecognitionHelper : IMessageSender
    {
        /// <summary>
        /// Replaced on every ListenUntilPause call, so the message handlers only ever complete the
        /// most recent request.
        /// </summary>
        private TaskCompletionSource<string> SpeechTaskSource { get; set; }
        /// <summary>
        /// Latest partial transcript; reset to null per request, so a FINAL arriving before any STT
        /// message yields null.
        /// </summary>
        private string CurrentPhrase;
        private VoiceRecognitionPopupView PopupView;


        /// <summary>
        /// Marks a cancelled result, kept apart from null, which means no speech service was found.
        /// </summary>
        public const string CANCELED_TEXT = "__CANCELED__";


        private static SpeechRecognitionHelper _instance;

        private SpeechRecognitionHelper()
        {
            // Each handler ignores messages when no request exists or the current one is already
            // completed, so late messages cannot alter a finished result.
            MessagingCenter.Subscribe(this, "STT", (IMessageSender sender, string result) => {

                var taskStillActive = SpeechTaskSource != null && !SpeechTaskSource.Task.IsCompleted;
                if (taskStillActive)
                {
                    CurrentPhrase = result;
                    PopupView?.UpdateText(CurrentPhrase);
                }
            });

            // The popup is closed before the task completes, so awaiting callers resume only after
            // it has been dismissed.
            MessagingCenter.Subscribe(this, "FINAL", async (IMessageSender sender) => {
                var taskStillActive = SpeechTaskSource != null && !SpeechTaskSource.Task.IsCompleted;
                if (taskStillActive)
                {
                    if (PopupView != null)
                        await PopupView.Close();

                    //Ensure Singleton Logic
                    //It's still possible that this task is not valid, because the CANCELLED may only be being asynchronously sent while in the background, but the app may still be alive in memory
                    //when the user triggers a new request
                    var requestSuccess = SpeechTaskSource.TrySetResult(CurrentPhrase);
                    if (!requestSuccess)
                        SpeechTaskSource.TrySetResult(CurrentPhrase);
                }
            });

            MessagingCenter.Subscribe(this, "CANCELED", async (IMessageSender sender) => {
                var taskStillActive = SpeechTaskSource != null && !SpeechTaskSource.Task.IsCompleted;

                if (taskStillActive)
                {
                    if (PopupView != null)
                        await PopupView.Close();

                    //Ensure Singleton Logic
                    //It's still possible that this task is not valid, because the CANCELLED may only be being asynchronously sent while in the background, but the app may still be alive in memory
                    //when the user triggers a new request
                    var requestSuccess = SpeechTaskSource.TrySetResult(CANCELED_TEXT);
                    if (!requestSuccess)
                        SpeechTaskSource.TrySetResult(CANCELED_TEXT);
                }
            });
        }
        /// <summary>
        /// Created on first use; the constructor registers the handlers, so they are subscribed
        /// once for the app's lifetime.
        /// </summary>
        private static SpeechRecognitionHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SpeechRecognitionHelper();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns true at once if both permissions are granted. Otherwise it requests each one
        /// that is Denied or Unknown, one after the other, and returns true only if both end up
        /// Granted. Any other status is not requested again and leads to false.
        /// </summary>
        public static async Task<bool> CheckOrRequestAccess() {
            var speechResult = await CrossPermissions.Current.CheckPermissionStatusAsync<SpeechPermission>();
            var micResult = await CrossPermissions.Current.CheckPermissionStatusAsync<MicrophonePermission>();


            //Check Access
            if (speechResult == PermissionStatus.Granted && micResult == PermissionStatus.Granted) 
            {
                return true;
            }

            // Undetermined or Denied => Request Access
            if (speechResult == PermissionStatus.Denied || speechResult == PermissionStatus.Unknown)
                speechResult = await CrossPermissions.Current.RequestPermissionAsync<SpeechPermission>();

            if (micResult == PermissionStatus.Denied || micResult == PermissionStatus.Unknown)
                micResult = await CrossPermissions.Current.RequestPermissionAsync<MicrophonePermission>();

            if(speechResult == PermissionStatus.Granted && micResult == PermissionStatus.Granted)
            {
                return true;
            }
            // Denied => Return False
            return false;
        }

        private Task<string> _ListenUntilPause()
        {
            SpeechTaskSource = new TaskCompletionSource<string>();
            CurrentPhrase = null;
            var service = DependencyService.Get<ISpeechToText>();
            if (service != null)
            {
                // Only iOS shows the transcript popup. Tapping its background cancels the service
                // rather than completing the task, so completion still comes through the message
                // handlers.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var (popup, dialog) = PopupHelper.InitializeAndOpenPopup(new VoiceRecognitionPopupView(), closeOnBackgroundClick: true);
                    
                    PopupView = popup;

                    dialog.BackgroundClicked += (s, e) =>
                    {
                        service.Cancel();
                    };
                }

                service.ListenUntilPause();
            }
            else
            {
                // With no ISpeechToText registered, the returned task is already complete with
                // null.
                SpeechTaskSource.SetResult(null);
            }

            return SpeechTaskSource.Task;
        }

        /// <summary>
        /// Static entry point; callers must tell a null result apart from CANCELED_TEXT.
        /// </summary>
        public static Task<string> ListenUntilPause() 
        {

            return Instance._ListenUntilPause();
        }
    }
}
