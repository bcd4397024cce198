/*
 * Edits the note for one cart line inside a popup and reports the result through the
 * UpdatedLineNote delegate. Save and the entry's Completed event share one path, which raises the
 * delegate with the text only when validation passes and otherwise shows a toast. Cancel raises it
 * with null.
 */
using System;
using System.Text.RegularExpressions;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Checkout
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartLineNotePopupView : ContentView
    {
        public delegate void SendLineNoteEventHandler(object source, string note);

        public SendLineNoteEventHandler UpdatedLineNote { get; set; }

        /// <summary>
        /// Anchored so the whole text must fit, e.g. "a;b" fails on the semicolon while empty text
        /// passes.
        /// </summary>
        readonly Regex LineNoteRegex = new Regex(@"^[-\w\s,\-_\.\/]{0,100}$", RegexOptions.Compiled);

        public CartLineNotePopupView(string existingNote)
        {
            InitializeComponent();

            NoteEntry.Text = existingNote ?? String.Empty;

            // Add the footer and cancel button
            MainStackLayout.Children.Add(new Controls.Interface.PopupFooter(new Command(HandleSave), new Command(HandleCancel), "Save", "Cancel"));

            NoteEntry.Completed += NoteEntry_Completed;
            NoteEntry.Label = NoteLabel;
            // A sender that is not a string is checked as empty text, which the pattern accepts.
            NoteEntry.CustomValidation = (sender) => LineNoteRegex.IsMatch(sender as string ?? String.Empty);
        }

        void HandleSave()
        {
            NoteEntry_Completed(this, null);
        }

        void HandleCancel()
        {
            // Null marks cancel, since save sends at least an empty string.
            UpdatedLineNote?.Invoke(this, null);
        }

        void NoteEntry_Completed(object sender, EventArgs e)
        {
            if (ValidationHelper.CheckRequiredInput(NoteEntry))
            {
                UpdatedLineNote?.Invoke(this, NoteEntry.Text ?? String.Empty);
            }
            else
            {
                MessageHelper.ShortToast("Note cannot exceed 100 characters, and no special characters allowed", Acr.UserDialogs.ToastPosition.Bottom);
            }
        }
    }
}
