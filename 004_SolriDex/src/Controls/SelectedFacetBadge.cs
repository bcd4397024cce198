/*
 * Builds a removable pill that shows one selected facet value. A rounded frame spans both columns
 * behind the text, a close icon sits in the fixed 25-unit right column, and a tap anywhere on the
 * grid raises Clicked.
 */
using System;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    public class SelectedFacetBadge : Grid
    {
        public EventHandler Clicked { get; set; }
        public string Text { get; set; }
        public string ParentName { get; set; }

        public SelectedFacetBadge(string text, string parent)
        {
            Text = text;
            ParentName = parent;

            BindingContext = this;

            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = 25 }
            };

            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = 30 },
            };

            Frame backingFrame = new Frame
            {
                Style = StyleHelper.GetStyle("BackgroundPrimary"),
                CornerRadius = 15,
                HasShadow = false,
                Padding = new Thickness(10, 0)
            };
            // Added before the label and icon so it is drawn beneath them, then stretched across
            // both columns.
            Children.Add(backingFrame, 0, 0);
            Grid.SetColumnSpan(backingFrame, 2);

            // Text is copied into the label once at construction, so changing the Text property
            // later does not change what is shown.
            Label textLabel = new Label
            {
                Text = Text,
                Margin = new Thickness(10, 5, 5, 5),
                TextColor = Color.FromHex(StyleHelper.GetDefaultColorString("White")),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Children.Add(textLabel, 0, 0);

            Children.Add(new Image
            {
                Source = "closeIcon2.png",
                Margin = 5,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 25
            }, 1, 0);

            // The badge itself is the sender, so handlers can read its Text and ParentName; the
            // event args are always null.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => Clicked?.Invoke(this, null))
            });
        }
    }
}
