/*
 * Collects a site address, starting from the previous entry, and reports the outcome through the
 * SendResult callback. Save, or pressing return in the entry, checks the current text and sends it
 * only if it has visible characters. Cancel sends null instead.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using SolriDex.Models;

namespace SolriDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteAddressPromptView : ContentView
    {
        public delegate void SendResultEventHandler(object source, string result);

        /// <summary>
        /// Gets the entered text after a valid save, or null on cancel, so a null result means the
        /// user backed out.
        /// </summary>
        public SendResultEventHandler SendResult { get; set; }

        public string TextInputResult { get; set; }
        private bool HasBeenSubmitted;

        public SiteAddressPromptView(string lastSiteEntry)
        {
            InitializeComponent();

            // A missing previous entry becomes an empty string, so TextInputResult starts as a
            // string.
            InputEntry.Text = lastSiteEntry ?? string.Empty;
            TextInputResult = InputEntry.Text;

            SaveButton.Clicked += SaveButtonClicked;
            InputEntry.TextChanged += InputEntry_TextChanged;
            InputEntry.Completed += InputEntry_Completed;
        }

        void InputEntry_Completed(object sender, EventArgs e)
        {
            // Pressing return goes through the same check as the save button.
            SaveButtonClicked(this, null);
        }

        public void OnAppearingAction()
        {
            // Focus on the text field
            this.InputEntry.Focus();
        }

        void SaveButtonClicked(object sender, EventArgs e)
        {
            HasBeenSubmitted = true;
            // Input such as "   " shows the validation message and sends nothing.
            if(TextInputResult.IsNullOrWhiteSpace())
            {
                ValidationLabel.IsVisible = true;
            }
            else
            {
                if (SendResult != null)
                {
                    SendResult(this, TextInputResult);
                }
            }
        }

        void InputEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextInputResult = InputEntry.Text;

            // Any edit hides the message until the next rejected save.
            ValidationLabel.IsVisible = false;
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (SendResult != null)
            {
                SendResult(this, null);
            }
        }
    }
}
