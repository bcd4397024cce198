using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Entry with the behaviour shared by the app's entries: selecting the whole text on focus,
    /// and turning off the iOS typing aids.
    /// </summary>
    public class CustomEntry : Entry
    {
        private bool _AllowIosHelp = true;

        /// <summary>
        /// When true, focusing the entry selects all of its text, so typing replaces it.
        /// </summary>
        public bool SelectOnFocus { get; set; }

        /// <summary>
        /// False turns off spell checking and word suggestions on iOS, for input such as user
        /// names and searches that is not prose. Other platforms are not changed.
        /// </summary>
        public bool AllowIosHelp
        {
            get { return _AllowIosHelp; }
            set
            {
                _AllowIosHelp = value;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    IsSpellCheckEnabled = value;
                    IsTextPredictionEnabled = value;
                }
            }
        }

        public CustomEntry()
        {
            Focused += CustomEntry_Focused;
        }

        /// <summary>
        /// The selection is posted to the main thread so it is applied after the platform has
        /// placed the cursor for the tap.
        /// </summary>
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            if (SelectOnFocus)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CursorPosition = 0;
                    SelectionLength = Text?.Length ?? 0;
                });
            }
        }
    }
}
