/*
 * Starts the platform speech-recognition activity from the activity captured at construction. The
 * recognized text is not returned by these methods. It arrives through that activity's
 * OnActivityResult under the VOICE request code. Cancel does nothing.
 */
using SolriDex.Services;
using Plugin.CurrentActivity;
using Android.Content;
using Android.Speech;
using Android.App;

namespace SolriDex.Droid.Services
{
    public class SpeechToTextService : ISpeechToText
    {
        Activity _activity;
        /// <summary>
        /// The recognition result comes back through this activity's OnActivityResult under this
        /// request code; MainActivity.OnActivityResult matches on it.
        /// </summary>
        internal const int VOICE = 10;

        public SpeechToTextService()
        {
            // The activity is captured once, so a later change of the current activity is not seen
            // by this instance.
            _activity = CrossCurrentActivity.Current.Activity;
        }

        public void Cancel()
        {
        }

        public void ListenUntilPause()
        {
            StartRecordingAndRecognizing();
        }

        void StartRecordingAndRecognizing()
        {
            if (Android.Content.PM.PackageManager.FeatureMicrophone == "android.hardware.microphone")
            {
                var intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                intent.PutExtra(RecognizerIntent.ExtraPrompt, "Speak now");
                // Input ends after 1500 ms of silence, and recognition is asked to listen for at
                // least 15000 ms.
                intent.PutExtra(RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 1500);
                intent.PutExtra(RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 1500);
                intent.PutExtra(RecognizerIntent.ExtraSpeechInputMinimumLengthMillis, 15000);
                // Only the single best match is requested, and it is recognized in the device's
                // default locale.
                intent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);
                intent.PutExtra(RecognizerIntent.ExtraLanguage, Java.Util.Locale.Default);
                _activity.StartActivityForResult(intent, VOICE);
            }
        }
    }
}
