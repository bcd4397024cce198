/*
 * Shows a dialog with a title, an optional extra line, a text entry, and a footer with complete
 * and cancel buttons. Both the footer's complete button and the keyboard's return key go through
 * OnCompleted. When input is required and the check fails, OnCompleted shows a toast; otherwise it
 * raises Completed with the entered text. The view does not close itself on completion, so a
 * subscriber has to close it. Cancelling raises Completed with a false flag and then closes the
 * view.
 */
using Acr.UserDialogs;
using System;
using SolriDex.Controls.Interface;
using SolriDex.Models;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Views.Popup
{
    public class TextInputPopupView : PopupViewBase
    {
        public delegate string TextReturnHandler(string text);

        /// <summary>
        /// Raised for both outcomes, so handlers should read TextReturnEventArgs.Completed before
        /// using Text.
        /// </summary>
        public EventHandler<TextReturnEventArgs> Completed { get; set; }
        private ValidationBorderedEntry TextEntry { get; set; }

        private bool Required { get; set; }

        public TextInputPopupView(
            string placeholder, 
            string title, 
            string existingText,
            string completeText, 
            string cancelText, 
            bool required,
            Keyboard keyboardType = null,
            string extraText = null
            )
        {
            Required = required;
            // A null keyboard falls back to the default keyboard.
            keyboardType =  keyboardType ?? Keyboard.Default;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Center;
            BackgroundColor = StyleHelper.GetDefaultColor("White");
            Margin = new Thickness(50);

            TextEntry = new ValidationBorderedEntry
            {
                Placeholder = placeholder,
                Text = existingText,
                SelectOnFocus = true,
                Keyboard = keyboardType
            };

            // The keyboard's return key runs the same validation as the footer's complete button.
            TextEntry.Completed += (sender, e) =>
            {
                OnCompleted();
            };

            var body = new StackLayout
            {
                Children = { TextEntry },
                Style = StyleHelper.GetStyle("DialogBody")
            };

            // Inserting at index 0 puts the extra text above the entry inside the body.
            if (!extraText.IsNullOrEmpty())
            {
                body.Children.Insert(0, new Label { Text = extraText });
            }

            Content = new StackLayout
            {
                Style = StyleHelper.GetStyle("DialogContainer"),
                Children =
                {
                    new Label{
                        Text = title,
                        Style = StyleHelper.GetStyle(Styles.DialogTitle),
                        LineBreakMode = LineBreakMode.WordWrap
                    },
                    body,

                    new PopupFooter(
                        new Command(OnCompleted),
                        new Command(OnCanceled),
                        completeText,
                        cancelText)
                }
            };
        }

        private void OnCompleted()
        {
            // When the check fails, the method returns without raising Completed, so the dialog
            // stays open with the toast shown.
            if (Required && !ValidationHelper.CheckRequiredInput(TextEntry))
            {
                MessageHelper.ShortToast("This field is required");
                return;
            }

            // The args carry true and the current entry text, which may be empty when input is not
            // required.
            this.Completed?.Invoke(true, new TextReturnEventArgs(true, TextEntry.Text));
        }


        public override void OnAppearingAction()
        {
            // Focusing when the popup appears brings up the keyboard; SelectOnFocus selects any
            // existing text.
            TextEntry.Focus();
        }

        public override void OnCanceled()
        {
            // Cancel args leave Text null, and Close runs only after subscribers have been
            // notified.
            this.Completed?.Invoke(this, new TextReturnEventArgs(false));
            Close();
        }
    }

    /// <summary>
    /// Completed false means the dialog was cancelled, in which case Text is null.
    /// </summary>
    public class TextReturnEventArgs : EventArgs
    {
        public string Text { get; set; }

        public bool Completed { get; set; }

        public TextReturnEventArgs(bool completed, string text = null)
        {
            Text = text;
            Completed = completed;
        }
    }
}
