/*
 * Shows a form for starting a live chat, built on the shared App.ChatService, and switches between
 * a loading view, the start-chat form and a no-operators view as the service's state changes.
 * OnAppearing attaches the availability and connection handlers and draws the first view;
 * OnDisappearing or the finalizer detaches them. Submitting checks both entries and sends a chat
 * request. Once the request is acknowledged, a one-minute timer waits for an operator: acceptance
 * opens the chat and leaves this page, while a timeout or leaving the page ends the request.
 * Screen changes are posted to the main thread because the timer callback runs on a thread-pool
 * thread.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using WAChat;
using WAChat.EventHandlers;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace SolriDex.Pages.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : Controls.FirebaseContentPage
    {
        /// <summary>
        /// True while AvailabilityChanged and ShowContent are attached to the service, so
        /// OnAppearing never attaches them twice.
        /// </summary>
        private bool _hasListeners;
        private System.Threading.Timer _PendingChatTimer;
        /// <summary>
        /// Set once a request is acknowledged. Acceptance, the timer callback and OnDisappearing
        /// each clear it, so only the first of them acts.
        /// </summary>
        private bool _IsWaitingForOperator;

        /// <summary>
        /// Reads App.ChatService on every access, so it can be null; each use checks for that.
        /// </summary>
        WAChat.ChatService _chatService
        {
            get { return App.ChatService; }
        }

        public ChatPage()
        {
            Title = "Chat";
            Icon = "wa_chatIcon.png";

            // The Android branch sets the same icon as the default; only iOS uses a different one.
            if (Device.RuntimePlatform == Device.Android)
            {
                Icon = "wa_chatIcon.png";
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                Icon = "ic_forum.png";
            }

            Helpers.ToolbarHelper.Initialize(this, false, false);

            InitializeComponent();
            ContactButton.Clicked += ContactButton_Clicked;
            StartChatButton.Clicked += StartChatButton_Clicked;

            // A null service or username gives an empty string, and the name "Anonymous" also
            // leaves the field blank, so the user has to type a real name.
            var username = _chatService?.Username ?? string.Empty;
            NameEntry.Text = username.InvariantEquals("Anonymous") ? string.Empty : username;
           

            NameEntry.Completed += NameEntry_Completed;
            InitialMessageEntry.Completed += InitialMessageEntry_Completed;


        }
        private async void ContactButton_Clicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationHelper.GetMainTabbedPage().SetTab(typeof(MorePage));

                var nav = NavigationHelper.GetCurrentPage()?.Navigation;
                if (nav?.NavigationStack?.Last()?.GetType() != typeof(ContactUsPage))
                {
                    await NavigationHelper.PushAsync(new ContactUsPage(), true);
                }
            }
            else
            {
                await NavigationHelper.ReplaceCurrentPage(new ContactUsPage(), this, true);
            }           
        }

        /// <summary>
        /// NameEntry_Completed mirrors this handler: Enter in either field submits if the other
        /// field is filled, and otherwise moves focus to the other field.
        /// </summary>
        private void InitialMessageEntry_Completed(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(NameEntry.Text))
            {
                StartChatButton_Clicked(this, null);
            }
            else
            {
                NameEntry.Focus();
            }
        }
        private void NameEntry_Completed(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(InitialMessageEntry.Text))
            {
                StartChatButton_Clicked(this, null);
            }
            else
            {
                InitialMessageEntry.Focus();
            }
        }

        private void StartChatButton_Clicked(object sender, EventArgs e)
        {
            var result = ValidationHelper.CheckRequiredInputs(new System.Collections.Generic.List<Controls.Interface.IValidationInput>()
            {
                NameEntry,
                InitialMessageEntry
            });

            // Item1 of the tuple is the pass flag; nothing is sent if either required input fails
            // or there is no service.
            if (result.Item1 && _chatService != null)
            {               
                // Removing the handler before adding it keeps a single subscription when the
                // button is tapped repeatedly. The request call is not awaited.
                _chatService.OnChatRequestReceived -= ReceivedChatRequest;
                _chatService.OnChatRequestReceived += ReceivedChatRequest;
                _chatService?.RequestChatAsync(NameEntry.Text, InitialMessageEntry.Text);
            }
        }

        ~ChatPage()
        {
            if (_hasListeners)
            {
                RemoveListeners();
            }
        }

        /// <summary>
        /// The service's acknowledgment of the request puts the page into the waiting state.
        /// </summary>
        void ReceivedChatRequest(object sender, WAChatEventArgs e)
        {
            _IsWaitingForOperator = true;

            // Due time 60000 ms with period -1 fires the callback once, after one minute. If the
            // page is still waiting, it ends the request and shows the no-response view.
            _PendingChatTimer = new System.Threading.Timer((state) =>
            {
                if(_IsWaitingForOperator)
                {
                    _IsWaitingForOperator = false;
                    _chatService?.TeminateChat(null, true);
                    _PendingChatTimer = null;
                    HidePendingChat(true);
                }
            }, this, 60000, -1);

            ShowPendingChat();

            // Swapping to the accepted event means a repeated acknowledgment cannot start a second
            // timer.
            if (_chatService != null)
            {
                _chatService.OnChatRequestReceived -= ReceivedChatRequest;
                _chatService.OnChatRequestAccepted += ChatRequestAccepted;
            }        
        }

        void ChatRequestAccepted(object sender, WAChatEventArgs e)
        {
            // Clearing the flag first turns a later timer callback into a no-op.
            _IsWaitingForOperator = false;
            _PendingChatTimer = null;

            App.OpenChat();

            // Navigation and entry edits must run on the main thread. iOS switches to the last
            // tab, and other platforms pop this page.
            Device.BeginInvokeOnMainThread(async () =>
            {
                InitialMessageEntry.Text = "";

                if (Device.RuntimePlatform == Device.iOS)
                {
                    NavigationHelper.GetMainTabbedPage().GoToLastTab();
                }
                else
                {
                    await NavigationHelper.PopAsync();
                }

                // The page under the chat gets the Chat item that opens it again once hidden.
                NavigationHelper.EnsureChatToolbarItemShows();
            });

            if (_chatService != null)
            {
                _chatService.OnChatRequestAccepted -= ChatRequestAccepted;
            }
        }

        /// <summary>
        /// Also handles InitializedConnection. Example: WillConnect true and IsInitialized false
        /// shows only the loader. WillConnect true, IsInitialized true and OperatorsAvailable false
        /// hides the loader and shows the no-operators view. A null service falls through to
        /// HideInitChat.
        /// </summary>
        void ShowContent(object sender, WAChatEventArgs e)
        {
            if (_chatService?.WillConnect ?? false)
            {
                if (_chatService?.IsInitialized != true)
                {
                    LoadingLayout.IsVisible = true;
                    return;
                }
            }

            LoadingLayout.IsVisible = false;

            if (_chatService?.WillConnect ?? false)
            {
                if (_chatService?.OperatorsAvailable ?? false)
                {
                    ShowInitChat();
                    return;
                }
            }

            HideInitChat();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Handlers are attached only once per appearance cycle; RemoveListeners resets the
            // flag.
            if (!_hasListeners)
            {
                if (_chatService != null)
                {
                    _chatService.OnOperatorAvailabilityChange += AvailabilityChanged;
                    _chatService.InitializedConnection += ShowContent;
                    _hasListeners = true;
                }
            }

            // Called directly so the page reflects the current state at once instead of waiting
            // for the next event.
            ShowContent(this, null);
        }

        void AvailabilityChanged(object sender, WAChatEventArgs<bool> e)
        {
            // Availability updates are ignored while loading or while the no-response label shown
            // after a timeout is visible, so that message is not replaced.
            if (!LoadingLayout.IsVisible && !NoOperatorsAvailLabel.IsVisible)
            {
                if (e.Data)
                {
                    ShowInitChat();
                }
                else
                {
                    HideInitChat();
                }
            }
        }

        /// <summary>
        /// The loading layout is reused with its own text, and both other stacks are hidden so only
        /// the waiting message shows.
        /// </summary>
        void ShowPendingChat()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                StartChatStack.IsVisible = false;
                NoOperatorsAvailableStack.IsVisible = false;
               
                // let user know whats happening
                LoadingLayout.Text = "Connecting you to an operator...";
                LoadingLayout.IsVisible = true;
            });
        }

        void HidePendingChat(bool showNoResponse)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // On timeout, the no-response label replaces the usual no-operators label inside
                // the same stack.
                if (showNoResponse)
                {
                    NoOperatorsAvailableStack.IsVisible = true;
                    NoOperatorsLabel.IsVisible = false;
                    NoOperatorsAvailLabel.IsVisible = true;
                }

                // restore everything
                LoadingLayout.IsVisible = false;
            });
        }

        void HideInitChat()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                StartChatStack.IsVisible = false;
                NoOperatorsAvailableStack.IsVisible = true;
            });
        }
        void ShowInitChat()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                StartChatStack.IsVisible = true;
                NoOperatorsAvailableStack.IsVisible = false;
            });
        }

        protected override void OnDisappearing()
        {
            if (_hasListeners)
            {
                RemoveListeners();
            }

            // Leaving while still waiting disposes the timer, detaches the acceptance handler and
            // ends the request with false, unlike the timeout, which passes true.
            if(_IsWaitingForOperator)
            {
                _IsWaitingForOperator = false;
                _PendingChatTimer?.Dispose();
                _PendingChatTimer = null;
                if (_chatService != null)
                {
                    _chatService.OnChatRequestAccepted -= ChatRequestAccepted;
                }
                _chatService?.TeminateChat(null, false);
            }

            base.OnDisappearing();
        }

        private void RemoveListeners()
        {
            // Cleared first so OnAppearing reattaches the handlers when the page shows again.
            _hasListeners = false;

            if (_chatService != null)
            {
                _chatService.OnOperatorAvailabilityChange -= AvailabilityChanged;
                _chatService.InitializedConnection -= ShowContent;
            }

        }
    }
}
