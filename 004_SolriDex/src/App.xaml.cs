/*
 * Sets up the app's shared static state and ties it to the app lifecycle. It builds one AutoMapper
 * instance for API and stored models, loads config, chooses the first page, and connects or
 * disconnects chat as connectivity changes. Chat is created lazily by InitChat and shown through
 * one cached popup that OpenChat re-adds and PurgeChatPopup drops. OnSleep records the sleep time
 * and purges the popup. OnResume either resets navigation after a long absence or, when online,
 * refreshes login and the cart count.
 */
using ApiModels;
using AutoMapper;
using Newtonsoft.Json;
using System;
using WAChat;
using WAChat.EventHandlers;
using WAChat.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Storage;
using SolriDex.Views.Chat;

namespace SolriDex
{
    public partial class App : Application
    {
        #region Variables
        /// <summary>
        /// Sent with ScreenHeight as the two-element Resolution array when chat initializes.
        /// </summary>
        public static int ScreenWidth;
        public static int ScreenHeight;

        public ApiAccess _ApiAccess { get; set; }

        public static IAppConfig AppConfig { get; set; }

        public static CartSummaryModel CurrentCartSummary { get; set; }

        public static ChatService ChatService { get; set; }

        public static IMapper Mapper { get; private set; }

        public static DateTime LastSummaryGet { get; set; } = DateTime.MinValue;

        public static int MissedChatMessages = 0;

        /// <summary>
        /// Reset to false by PurgeChatPopup along with the cached popup.
        /// </summary>
        public static bool HasTerminatedChat = false;

        /// <summary>
        /// Resume threshold: 4.9 minutes asleep takes the light refresh path in OnResume, while 5.0
        /// or more resets to the initial page.
        /// </summary>
        private int MinutesToSleepForReset => 5;

        public static Uri ReferrerURI;

        /// <summary>
        /// Cached so that repeated OpenChat calls re-add the same popup instance instead of
        /// building a new one.
        /// </summary>
        private static ChatPopupView chatPopupView;
        #endregion

        #region Constructors
        public App(string referrerURI)
        {
            // A null or empty argument leaves ReferrerURI null, and a non-empty string that is not
            // an absolute URI makes the Uri constructor throw before any setup runs.
            ReferrerURI = string.IsNullOrEmpty(referrerURI) ? null : new Uri(referrerURI);

            // Runs before InitializeComponent and HandleInitialPage, so Mapper exists before any
            // page is loaded.
            HandleMappings();
            try
            {
                InitializeComponent();

                AppConfig = ConfigLocator.GetAppConfig();

                NavigationHelper.HandleInitialPage();

                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Does nothing until InitChat has created the service. Only NetworkAccess.Internet
        /// reconnects, and every other state, including constrained or local access, disconnects.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (ChatService != null)
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    await ChatService.ConnectAsync();
                }
                else
                {
                    await ChatService.DisconnectAsync();
                }
            }
        }
        #endregion

        #region Private Functions
        private void HandleMappings()
        {
            try
            {
                Mapper = new MapperConfiguration(cfg =>
                {
                    cfg.CreateTwoWayMap<OrderTemplatePermissionDetailsModel, StoredOrderTemplatePermissionDetail>();
                    cfg.CreateTwoWayMap<OrderTemplateItemDetail, StoredOrderTemplateItemDetail>();
                    cfg.CreateTwoWayMap<OrderTemplateDetailModel, StoredTemplateDetailModel>();
                    cfg.CreateTwoWayMap<PriceDisplayReturn, StoredPriceDisplayReturn>();
                    cfg.CreateTwoWayMap<FavoriteCategories, StoredFavoritesCategory>();
                    cfg.CreateTwoWayMap<OrderTemplateHeader, StoredOrderTemplate>();
                    cfg.CreateTwoWayMap<WishListHeader, StoredWishListHeader>();
                    cfg.CreateTwoWayMap<PricingObject, StoredPricingObject>();
                    cfg.CreateTwoWayMap<WishListItem, StoredWishListItem>();
                    cfg.CreateTwoWayMap<PriceDisplay, StoredPriceDisplayV2>();
                    cfg.CreateTwoWayMap<AddressInfo, StoredAddressInfo>();
                    cfg.CreateTwoWayMap<QueueableAction, StoredQueueableAction>();
                    cfg.CreateTwoWayMap<AppFAQModel, StoredFAQModel>();
                    cfg.CreateTwoWayMap<SimpleSku, StoredSimpleSku>();
                    cfg.CreateTwoWayMap<QueueableItem, StoredQueueableItem>();
                    // The wish list model is mapped one way in each direction, so the storage
                    // direction can carry its own AfterMap.
                    cfg.CreateMap<StoredWishListModel, WishListModel>();
                    // ParentId takes the header's Id as a string, or a fresh GUID when Header is
                    // null, so a stored list never gets a null parent.
                    cfg.CreateMap<WishListModel, StoredWishListModel>().AfterMap((s, d) => d.ParentId = s.Header?.Id.ToString() ?? Guid.NewGuid().ToString());
                }).CreateMapper();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void InitChat(string theme)
        {
            if(ChatService == null)
            {
                // Built only once, with the theme, a factory for the init payload, a callback that
                // stores new user ids, and the previously stored chat user id.
                ChatService = new ChatService(theme, async () =>
                {
                    // The chat user is fetched each time the factory runs, so the payload reflects
                    // the current account.
                    WAChatUserInfo chatUser = await ApiHelper.CurrentAccess.GetChatUser();
                    return new InitChatModel
                    {
                        DeviceInfo = new ClientDeviceInfo
                        {
                            BrowserInfo = new BrowserInfo
                            {
                                Mobile = true,
                                Name = "WA_Mobile",
                                OS = ExceptionHelper.GetPlatformName() + " : " + DependencyService.Get<IVersions>()?.GetOSVersion(),
                                Version = DependencyService.Get<IVersions>()?.GetAppVersion()
                            },
                            Resolution = new int[] { ScreenWidth, ScreenHeight }
                        },
                        // Leave this empty so that the server doesn't crash when a name with an apostrophe gets sent.
                        Username = chatUser.IsAnonymous ? string.Empty : chatUser.Name,
                        UserInfo = chatUser,
                        WindowLocation = new WindowLocation()
                    };
                }, async userId =>
                {
                    // Persisting right away means the id is available to later InitChat calls
                    // through GetChatUserId.
                    StorageHelper.SetChatUserId(userId);
                    await StorageHelper.PersistStorage();
                }, StorageHelper.GetChatUserId());
                // Subscribed only when the service is created, so the handler is never attached
                // twice.
                ChatService.StartedWithChat += ChatService_StartedWithChat;
            }
        }

        private static void ChatService_StartedWithChat(object sender, WAChatEventArgs e)
        {
            // The chat toolbar item is ensured on every platform except iOS.
            if(Device.RuntimePlatform != Device.iOS)
            {
                NavigationHelper.EnsureChatToolbarItemShows();
            }
        }

        public static void OpenChat()
        {
            if (ChatService != null)
            {
                // Popup work touches views, so it is marshalled to the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (chatPopupView != null)
                    {
                        await PopupHelper.AddPopup(chatPopupView.Popup, true);
                    }
                    else
                    {
                        // The first open builds the popup and keeps the returned instance for
                        // reuse.
                        chatPopupView = PopupHelper.InitializeAndOpenPopup(new ChatPopupView(), true).popup;
                    }
                });
            }
        }

        public static void PurgeChatPopup()
        {
            // Dropping the cache makes the next OpenChat build a fresh popup.
            chatPopupView = null;
            HasTerminatedChat = false;
        }
        #endregion

        #region Protected Functions
        protected override void OnStart()
        {
        }

        protected override async void OnSleep()
        {
            // Saved and persisted so that OnResume can measure how long the app was away.
            StorageHelper.SetSleepTime(DateTime.Now);
            await StorageHelper.PersistStorage();
            ApiHelper.CurrentAccess.CancelAllRequests();
            // Any open chat popup is discarded, so after resuming, chat reopens as a new view.
            PurgeChatPopup();
        }

        protected override async void OnResume()
        {
            // API access is refreshed before any resume path makes calls.
            ApiHelper.RefreshApiAccess().UseCredentialGenerator = true;
            DateTime? sleepTime = StorageHelper.GetSleepTime();
            // A missing sleep time is treated like a long absence and triggers the full reset.
            if (sleepTime == null || DateTime.Now.Subtract(sleepTime.Value).TotalMinutes >= MinutesToSleepForReset)
            {
                NavigationHelper.HandleInitialPage();
                // Cleared after a reset so a stale time is not reused.
                StorageHelper.ClearSleepTime();
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The login check is awaited first, so the cart count is updated after it
                // completes.
                await AccountHelper.IsLoggedIn();
                NavigationHelper.UpdateCartItemCount();
            }
        }
        #endregion
    }
}
