/*
 * Builds a two-row dialog footer grid: a one-unit top border, then tappable OK and Cancel label
 * stacks wired to the given commands. On iOS the stacks fill the outer columns with an optional
 * one-unit divider between them. On other platforms both sit right-aligned in one horizontal
 * StackLayout across all columns. A null command hides its stack at the end, so passing one
 * command gives a single-button footer.
 */
using System;
using Xamarin.Forms;
using SolriDex.Helpers;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Popup footer with OK and Cancel buttons for use in popups.
    /// </summary>
    public class PopupFooter : Grid
    {
        public PopupFooter(Command okCommand = null, Command cancelCommand = null, string okText = "OK", string cancelText = "Cancel")
        {
            // Despite the names, bothbuttons only tracks whether an OK command was given, and
            // oneButton only tracks whether a Cancel command was given.
            bool bothbuttons = okCommand != null;
            bool oneButton = cancelCommand != null;

            this.RowSpacing = 0;
            this.ColumnSpacing = 0;

            // Row 0 is a one-unit strip for the top border and column 1 a one-unit slot for the
            // iOS divider; the other row and columns share the remaining space.
            this.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = 1 },
                new RowDefinition {Height = GridLength.Star }
            };

            this.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = GridLength.Star },
                new ColumnDefinition {Width = 1 },
                new ColumnDefinition {Width = GridLength.Star }
            };

            HorizontalRow TopBorderRow = new HorizontalRow();
            this.Children.Add(TopBorderRow,0,0);
            Grid.SetColumnSpan(TopBorderRow, 3);

            // On Android the label text is upper-cased, so okText and cancelText must not be null
            // there.
            CancelStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = StyleHelper.GetStyle("DialogButtonStack"),
                Children = { new Label { Style = StyleHelper.GetStyle("DialogButton"), Text = (Device.RuntimePlatform == Device.Android) ? cancelText.ToUpper() : cancelText } }
            };

            CancelStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = cancelCommand
            });

            OKStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = StyleHelper.GetStyle("DialogButtonStack"),
                Children = { new Label { Style = StyleHelper.GetStyle("DialogButton"), Text = (Device.RuntimePlatform == Device.Android) ? okText.ToUpper() : okText } }
            };

            OKStack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = okCommand
            });

            if (Device.RuntimePlatform == Device.iOS)
            {
                
                CancelStack.Padding = new Thickness(10);
                OKStack.Padding = new Thickness(10);
                this.Children.Add(CancelStack, 0, 1);
                
                // The divider is added only when both a Cancel and an OK command exist.
                if(oneButton && bothbuttons)
                {
                    this.Children.Add(new VerticalRow(), 1, 1);
                }
                
                this.Children.Add(OKStack, 2, 1);
            }
            else
            {
                // EndAndExpand on Cancel absorbs the leading free space, which pushes both stacks
                // to the right edge with OK last.
                CancelStack.HorizontalOptions = LayoutOptions.EndAndExpand;
                OKStack.HorizontalOptions = LayoutOptions.End;
                
                var footer = new StackLayout
                {
                    Children = { CancelStack, OKStack },
                    Orientation = StackOrientation.Horizontal,
                    Style = StyleHelper.GetStyle("DialogFooter"),
                };

                this.Children.Add(footer, 0, 1);
                Grid.SetColumnSpan(footer, 3);
            }

            // Grid.SetColumnSpan only changes layout for direct grid children, as on iOS;
            // elsewhere the stacks are inside the footer StackLayout, so only the hiding matters.
            // With both commands null, both stacks are hidden.
            if (!oneButton)
            {
                Grid.SetColumnSpan(OKStack, 3);
                CancelStack.IsVisible = false;
            }

            if(!bothbuttons)
            {
                Grid.SetColumnSpan(CancelStack, 3);
                OKStack.IsVisible = false;
            }
        }

        public StackLayout OKStack { get; set; }
        public StackLayout CancelStack { get; set; }
    }
}
