/*
 * Shows a live chat session with an operator inside a popup and keeps it in step with
 * App.ChatService. The constructor seeds the message list from the service's history, builds the
 * list, typing banner, editor and buttons, and subscribes to the service's message, typing and
 * termination events. Incoming events are moved onto the main thread. They append messages,
 * animate the "is typing" banner, or switch the popup into its ended state. _IsOpen is set by
 * OnAppearingAction and cleared on hide or disappear. It decides whether new messages scroll the
 * list and show the banner, or instead count as missed and raise a toast.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using WAChat;
using Xamarin.Essentials;
using Xamarin.Forms;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Chat;
using SolriDex.Views.Popup;

namespace SolriDex.Views.Chat
{
    public class ChatPopupView : PopupViewBase
    {
        /// <summary>
        /// Reads App.ChatService on every access, so each use sees whatever instance is current;
        /// that is why nearly every use is null-checked.
        /// </summary>
        private ChatService _ChatService =>
                App.ChatService;

        private ObservableCollection<MessageContainer> _Messages;

        private LoadingLayout _Loader;

        private ListView _MessagesListView;
        private BorderedEditor _MessageEditor;

        private Throttler _Throttler;

        private ContentView _TypingNotifierView;
        private Label _TypingNotifierLabel;
        private Debouncer _HideTypingDebouncer;

        private CustomButton _EndChatButton;
        private CustomButton _SendButton;
        private CustomButton _EndedChatCloseButton;

        /// <summary>
        /// True only between OnAppearingAction and a hide or disappear; gates scrolling, the typing
        /// banner and missed-message counting.
        /// </summary>
        private bool _IsOpen = false;
        /// <summary>
        /// Set once by the termination event; it turns both end buttons into plain "close the
        /// popup" actions.
        /// </summary>
        private bool _Terminated = false;

        public ChatPopupView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            BackgroundColor = StyleHelper.GetDefaultColor("White");

            _Throttler = new Throttler(1000);
            _HideTypingDebouncer = new Debouncer(3000);

            _Loader = new LoadingLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20),
                IsVisible = false
            };

            // Starts from the service's existing messages; a missing service or a null history
            // gives an empty list instead of throwing.
            _Messages = new ObservableCollection<MessageContainer>(_ChatService?.GetAllMessages()?.Select(m => new MessageContainer(m)) ?? new List<MessageContainer>());

            _MessagesListView = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleHelper.GetDefaultColor("Gray"),
                ItemTemplate = DataTemplateHelper.GetChatTemplate(_ChatService?.Username),
                SeparatorVisibility = SeparatorVisibility.None,
                ItemsSource = _Messages,
                HasUnevenRows = true
            };

            ((System.Collections.Specialized.INotifyCollectionChanged)_MessagesListView.ItemsSource).CollectionChanged += MessageView_CollectionChanged;

            // Every change to this collection, including ones raised by
            // ChatService_OnMessageReceived, scrolls to the bottom while the popup is open.
            _MessageEditor = new BorderedEditor
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Chat,
                AutomationId = "ChatMessageEntry"
            };

            // Completed is hooked everywhere except iOS, while TextChanged also treats a trailing
            // newline as a send on every platform.
            if (Device.RuntimePlatform != Device.iOS)
                _MessageEditor.Completed += MessageEntry_Completed;
            _MessageEditor.TextChanged += MessageEntry_TextChanged;
            _MessageEditor.Focused += _MessageEditor_Focused;

            _SendButton = new CustomButton
            {
                Image = "baseline_send_white_18.png",
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 60,
                HeightRequest = 40,
                CornerRadius = 0,
                CustomCornerRadius = RadiusType.Normal,
                Style = StyleHelper.GetStyle("ButtonPrimary")
            };
            _SendButton.Clicked += SendButton_Clicked;

            _TypingNotifierLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            // Starts collapsed at height 0; ShowTyping and HideTyping animate it between 0 and 30.
            _TypingNotifierView = new ContentView
            {
                Content = _TypingNotifierLabel,
                HeightRequest = 0
            };

            _EndChatButton = new CustomButton
            {
                Text = "End Chat",
                FontSize = 10,
                Style = StyleHelper.GetStyle("ButtonDanger"),
                WidthRequest = 80,
                HeightRequest = 40,
                Padding = 0
            };

            _EndChatButton.Clicked += _EndChatButton_Clicked;

            var CloseImg = new Image
            {
                Source = "noteIcon.png",
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 40,
                WidthRequest = 40,
            };

            CloseImg.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await PopupHelper.RemovePopup(Popup);
                    _IsOpen = false;
                })
            });

            _EndedChatCloseButton = new CustomButton
            {
                Text = "Close Chat",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Style = StyleHelper.GetStyle("ButtonTertiary"),
                CustomCornerRadius = RadiusType.Normal,
                CornerRadius = 0
            };

            // Shares the End Chat handler; this button only becomes visible after termination, so
            // it always takes the _Terminated branch and just closes the popup.
            _EndedChatCloseButton.Clicked += _EndChatButton_Clicked;

            StackLayout mainLayout = new StackLayout
            {
                Children =
                {
                    PopupHelper.GetPopupHeader($"Chatting with {_ChatService?.ChatRoom?.Operators?.FirstOrDefault().Value?.DisplayName ?? "Operator" }", new Command(async () => {
                                                    await PopupHelper.RemovePopup(Popup);
                                                    _IsOpen = false;
                    }), new Command(() => { _EndChatButton_Clicked(this, null); }), "Hide", "End Chat", Device.RuntimePlatform == Device.iOS ? "White" : null, false),
                    _MessagesListView,
                    _TypingNotifierView,
                    new HorizontalRow {HeightRequest = 4, BackgroundColor = StyleHelper.GetDefaultColor("Primary")},
                    new StackLayout
                    {
                        Padding = Device.RuntimePlatform != Device.iOS ? new Thickness(15) : new Thickness(15, 15, 15, 25),
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            _MessageEditor,
                            _SendButton,
                            _EndedChatCloseButton
                        }
                    }
                },
                Spacing = 0
            };

            Content = mainLayout;

            // Handlers are attached to the service instance present now; DisconnectListeners later
            // detaches from whatever App.ChatService is at that time.
            if (_ChatService != null)
            {
                _ChatService.OnMessageReceived += ChatService_OnMessageReceived;
                _ChatService.OnOperatorStartTyping += _ChatService_OnOperatorStartTyping;
                _ChatService.OnOperatorStopTyping += _ChatService_OnOperatorStopTyping;
                _ChatService.OnChatTerminated += _ChatService_OnChatTerminated;
            }
        }

        /// <summary>
        /// Waits before scrolling, presumably to let the keyboard layout settle; ScrollToBottom
        /// adds its own 200 ms, so the scroll lands about 400 ms after focus.
        /// </summary>
        private async void _MessageEditor_Focused(object sender, FocusEventArgs e)
        {
            await Task.Delay(200);
            ScrollToBottom();
        }

        private void MessageView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_IsOpen)
            {
                ScrollToBottom();
            }
        }

        private void _ChatService_OnChatTerminated(object sender, WAChat.EventHandlers.WAChatEventArgs<string> e)
        {
            // Termination can be raised off the UI thread, so all control changes are marshalled
            // to the main thread. The editor and send button are hidden, and the full-width close
            // button is shown.
            Device.BeginInvokeOnMainThread(() =>
            {
                _Terminated = true;
                _EndChatButton.Text = "Close";

                _MessageEditor.IsEnabled = false;
                _MessageEditor.IsVisible = false;
                _SendButton.IsEnabled = false;
                _SendButton.IsVisible = false;
                _EndedChatCloseButton.IsVisible = true;

                App.HasTerminatedChat = true;
            });
        }

        private async void _EndChatButton_Clicked(object sender, EventArgs e)
        {
            // After termination there is no session left to end, so the popup is simply removed
            // without asking for confirmation.
            if (_Terminated)
            {
                await PopupHelper.RemovePopup(Popup);
            }
            else
            {
                bool confirmed = await PopupHelper.Confirm("Are you sure you want to end this chat session?", "", "Yes", "No");
                if (confirmed && _ChatService != null)
                {
                    // The popup is removed only through the callback given to TeminateChat, so it
                    // stays open if the user declines or no service exists.
                    await _ChatService.TeminateChat(async () =>
                    {
                        await PopupHelper.RemovePopup(Popup);
                    },
                    false);
                }
            }
        }

        private void _ChatService_OnOperatorStopTyping(object sender, WAChat.EventHandlers.WAChatEventArgs<string> e)
        {
            HideTyping();
        }

        private void _ChatService_OnOperatorStartTyping(object sender, WAChat.EventHandlers.WAChatEventArgs<string> e)
        {
            ShowTyping(e.Data);
            // Each start event hands a hide to the debouncer, which lets the banner clear itself
            // even if a stop event never arrives.
            _HideTypingDebouncer.Run(() => { HideTyping(); }, true);
        }

        private void HideTyping()
        {
            if (_IsOpen)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Skips the animation when the banner is already collapsed, so repeated stop
                    // events do nothing.
                    if (_TypingNotifierView.Height > 0)
                        _TypingNotifierView.Animate("HideTypingNotification", v => _TypingNotifierView.HeightRequest = v, 30, 0, 16, 250, Easing.SinOut, null, null);
                });
            }
        }

        private void ShowTyping(string name)
        {
            if (_IsOpen)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only animates from a partly or fully closed banner, so a burst of start
                    // events neither restarts the animation nor rewrites the label.
                    if (_TypingNotifierView.Height < 30)
                    {
                        _TypingNotifierLabel.Text = name + " is typing...";
                        _TypingNotifierView.Animate("ShowTypingNotification", v => _TypingNotifierView.HeightRequest = v, 0, 30, 16, 250, Easing.SinOut, null, null);
                    }
                });
            }
        }

        private async void MessageEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A trailing newline is treated as Enter. For example, "hi\n" is sent as "hi", because
            // SendMessage trims the text.
            if (e.NewTextValue.Length > 0 && e.NewTextValue?.Last() == '\n')
            {
                MessageEntry_Completed(sender, e);
            }
            else if (e.NewTextValue.IsNullOrEmpty())
            {
                // Clearing the text, including the clear done by SendMessage after a send, tells
                // the operator that typing stopped.
                await _ChatService.SendStopTyping();
            }
            else
            {
                // Non-empty edits go through the throttler rather than calling SendStartTyping on
                // every keystroke.
                _Throttler.Run(async () => { await _ChatService?.SendStartTyping(); });
            }
        }

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            await SendMessage(_MessageEditor.Text?.Trim());
        }

        private async void MessageEntry_Completed(object sender, EventArgs e)
        {
            await SendMessage(_MessageEditor.Text?.Trim());
        }

        ~ChatPopupView()
        {
            DisconnectListeners();
        }

        private void DisconnectListeners()
        {
            if (_ChatService != null)
            {
                _ChatService.OnMessageReceived -= ChatService_OnMessageReceived;
                _ChatService.OnOperatorStartTyping -= _ChatService_OnOperatorStartTyping;
                _ChatService.OnOperatorStopTyping -= _ChatService_OnOperatorStopTyping;
                _ChatService.OnChatTerminated -= _ChatService_OnChatTerminated;
            }
        }

        private void ChatService_OnMessageReceived(object sender, WAChat.EventHandlers.WAChatEventArgs<WAChat.Models.MessagePayload> e)
        {
            // Every message is appended whether or not the popup is open. Only a closed popup
            // bumps App.MissedChatMessages and shows a toast with the event text or the sender's
            // name.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!_IsOpen)
                {
                    App.MissedChatMessages++;

                    if (e.Data.IsEvent)
                    {
                        MessageHelper.ShortToast(e.Data.Message);
                    }
                    else
                    {
                        MessageHelper.ShortToast(("New message from " + e.Data.DisplayName));

                    }
                    NavigationHelper.UpdateMissedChatCount();
                }

                _Messages.Add(new MessageContainer(e.Data));
            });
        }

        private async Task SendMessage(string message)
        {
            // Trimmed whitespace-only input becomes empty and is dropped; the editor is cleared
            // only after the send completes.
            if (!message.IsNullOrEmpty() && _ChatService != null)
            {
                await _ChatService.SendMessageAsync(message);
                Device.BeginInvokeOnMainThread(() =>
                {
                    _MessageEditor.Text = "";
                });
            }
        }

        /// <summary>
        /// Once the chat has ended, disappearing also detaches events and purges the cached popup,
        /// so the next chat gets a fresh view; a live chat keeps listening while hidden.
        /// </summary>
        public override void OnDisappearingAction()
        {
            _IsOpen = false;
            if (_Terminated)
            {
                DisconnectListeners();
                App.PurgeChatPopup();
                NavigationHelper.EnsureChatToolbarItemHidden();
            }
        }

        private MessageContainer GetLastMessage()
            => _Messages.LastOrDefault();

        private void ScrollToBottom()
        {
            // The delay gives the list time to lay out a newly added item before scrolling; an
            // empty list leaves nothing to scroll to.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(200);
                var lastMessage = GetLastMessage();
                if (lastMessage != null)
                    _MessagesListView.ScrollTo(lastMessage, ScrollToPosition.End, true);
            });
        }

        /// <summary>
        /// Opening the popup counts all messages as seen, so the missed count resets to 0 before
        /// the badge is refreshed.
        /// </summary>
        public override void OnAppearingAction()
        {
            _IsOpen = true;
            App.MissedChatMessages = 0;
            NavigationHelper.UpdateMissedChatCount();
            ScrollToBottom();
        }
    }
}
