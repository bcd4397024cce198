/*
 * Renders one chat message either as a centred event banner or as a chat bubble with a sender and
 * time line beneath it. The constructor stores the username and colours and builds all three child
 * views once. Setting Message later runs the property-changed callback, which fills in the text
 * and toggles which children are visible. Whether a message is the user's own is decided by
 * comparing its display name with the stored username, and that choice sets the bubble's side,
 * margins and colours. Because every branch resets visibility, the same view can show an event and
 * then a normal message.
 */
using System;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using WAChat;
using WAChat.Models;
using Xamarin.Forms;

namespace SolriDex.Views.Chat
{
    /// <summary>
    /// View for displaying a message
    /// </summary>
    public class MessageView : StackLayout
    {
        /// <summary>
        /// Our backing data that this view will show
        /// </summary>
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(MessagePayload), typeof(MessageView), null,
                                     BindingMode.OneWay, null,
                                     (BindableObject b, object o, object n) =>
                                     {
                                         // Set our content
                                         if (b is MessageView mv && n is MessagePayload p)
                                         {
                                             // Event messages hide the bubble and the sender line
                                             // and show only the banner; the callback does nothing
                                             // when the new value is null or not a MessagePayload,
                                             // so clearing Message leaves the previous content on
                                             // screen.
                                             if (p.IsEvent)
                                             {
                                                 mv.EventMessageTextLabel.Text = p.Message;
                                                 mv.MessageCard.IsVisible = false;
                                                 mv.FromLabel.IsVisible = false;
                                                 mv.EventGrid.IsVisible = true;
                                             }
                                             else
                                             {
                                                 mv.EventGrid.IsVisible = false;
                                                 mv.MessageTextLabel.Text = p.Message;
                                                 mv.MessageCard.IsVisible = true;
                                                 mv.FromNameSpan.Text = p.DisplayName;
                                                 // The timestamp is converted to the device's local
                                                 // time and shown as a short time string, so only the
                                                 // time of day appears, without the date.
                                                 mv.FromTimeSpan.Text = p.TimeStamp.ToLocalTime().ToShortTimeString();
                                                 mv.FromLabel.IsVisible = true;
                                                 // we own the msg
                                                 if (p.DisplayName == mv.Username)
                                                 {
                                                     // Own messages use the 150-unit left margin and end
                                                     // alignment, which pushes the bubble to the right
                                                     // edge.
                                                     mv.MessageCard.Margin = mv.MessageMarginFrom;
                                                     mv.MessageTextLabel.HorizontalTextAlignment = TextAlignment.End;
                                                     mv.MessageTextLabel.TextColor = mv.FromTextColor;
                                                     mv.MessageCard.BackgroundColor = mv.FromBodyColor;
                                                     mv.MessageCard.HorizontalOptions = LayoutOptions.EndAndExpand;
                                                     mv.FromLabel.HorizontalTextAlignment = TextAlignment.End;
                                                 }
                                                 else // someone else
                                                 {
                                                     // Other senders get the mirrored margin and start
                                                     // alignment, which places the bubble on the left.
                                                     mv.MessageCard.Margin = mv.MessageMarginTo;
                                                     mv.MessageTextLabel.HorizontalTextAlignment = TextAlignment.Start;
                                                     mv.MessageTextLabel.TextColor = mv.ToTextColor;
                                                     mv.MessageCard.BackgroundColor = mv.ToBodyColor;
                                                     mv.MessageCard.HorizontalOptions = LayoutOptions.StartAndExpand;
                                                     mv.FromLabel.HorizontalTextAlignment = TextAlignment.Start;
                                                 }
                                                 // Makes the card re-measure after its margin and
                                                 // alignment change.
                                                 mv.MessageCard.ForceLayout();
                                             }
                                         }
                                     });

        /// <summary>
        /// Get/set the message this view shows
        /// </summary>
        public MessagePayload Message
        {
            // Reads and writes go through the bindable property, so both bindings and direct sets
            // trigger the callback.
            get => (MessagePayload)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }
        Grid EventGrid;

        Span FromNameSpan;
        Span FromTimeSpan;
        Label MessageTextLabel;
        Label EventMessageTextLabel;
        Label FromLabel;
        /// <summary>
        /// Thickness order is left, top, right, bottom: own messages leave 150 units free on the
        /// left, and others leave 150 on the right.
        /// </summary>
        Thickness MessageMarginFrom = new Thickness(150, 10, 5, 0);
        Thickness MessageMarginTo = new Thickness(5, 10, 150, 0);

        CardView MessageCard;

        string Username;
        Color FromBodyColor;
        Color FromTextColor;
        Color ToBodyColor;
        Color ToTextColor;
        Color EventTextColor;

        /// <summary>
        /// Colours are stored first because the event label built below reads EventTextColor;
        /// accent colours both the event text and the sender line.
        /// </summary>
        public MessageView(string username, Color fromBody, Color fromText, Color toBody, Color toText, Color accent)
        {
            // Store our colors/username
            Username = username;
            FromBodyColor = fromBody;
            FromTextColor = fromText;
            ToBodyColor = toBody;
            ToTextColor = toText;
            EventTextColor = accent;

            // Create our view for a event messages
            EventMessageTextLabel = new Label
            {
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = EventTextColor,
                Margin = new Thickness(0, 10)
            };
            EventGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // The one-unit rule and the padded label both go into cell 0,0, so the label sits over
            // the vertically centred line and its gray background covers the line behind the text.
            EventGrid.Children.Add(new HorizontalRow
            {
                BackgroundColor = StyleHelper.GetDefaultColor("DarkGray"),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            }, 0, 0);
            EventGrid.Children.Add(new ContentView
            {
                Padding = new Thickness(20, 10),
                Content = EventMessageTextLabel,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = StyleHelper.GetDefaultColor("Gray")
            }, 0, 0);

            // Create our card view for messages
            MessageTextLabel = new Label
            {
                FontSize = 15,
                LineBreakMode = LineBreakMode.WordWrap
            };

            MessageCard = new CardView
            {
                Content = MessageTextLabel,
                MinimumWidthRequest = 50,
                Padding = new Thickness(10)
            };

            FromNameSpan = new Span
            {
                FontAttributes = FontAttributes.Bold
            };

            FromTimeSpan = new Span();

            // Name, a literal space and the time are combined in one label so they share the same
            // font size and colour.
            FromLabel = new Label
            {
                Margin = 10,
                FontSize = 10,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        FromNameSpan,
                        new Span { Text = " " },
                        FromTimeSpan
                    }
                },
                TextColor = accent
            };

            Margin = new Thickness(15, 0);
            Spacing = 0;

            // Add our views to ourself
            Children.Add(EventGrid);
            Children.Add(MessageCard);
            Children.Add(FromLabel);
        }
    }
}
