/*
 * Wraps every call the app makes to the store's REST API behind typed async methods, one per
 * endpoint, grouped by controller. Each public method builds its path and query parameters and
 * hands off to the private Get/Post/Put/Delete helpers. Those helpers format a versioned URL with
 * BuildApiUrl and send it through ClientAsyncRequest, which checks connectivity, attaches stored
 * OAuth credentials, retries failed attempts and deserializes the response. Tokens returned by the
 * server are written back to storage. Cart-changing calls also persist the cart cookie so a later
 * container can be seeded from it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using ApiModels;
using ApiModels2.Helpers;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Essentials;
using SolriDex.Models;
using SolriDex.Helpers;
using SolriDex.Services;

namespace SolriDex
{
    /// <summary>
    /// An instance is bound to one site through the OAuthClient built in the constructor; the
    /// error-loop counters it uses are static and so shared by every instance.
    /// </summary>
    public class ApiAccess
    {
        /// <summary>
        /// Sent as the "theme" header for sites matching the prefix checked in SetupClient and
        /// IsValidConnection, and used to pick the DEBUGURL host.
        /// </summary>
        public static readonly string DEBUGTHEME = "template1";
        private OAuthClient Client;
        private string Site;

        /// <summary>
        /// Controller names become the first path segment after the version, e.g.
        /// "{BaseApiPath}/v2/Carts/Summary".
        /// </summary>
        public const string SITES_CONTROLLER = "Sites";
        public const string USERS_CONTROLLER = "Users";
        public const string CART_CONTROLLER = "Carts";
        public const string CHECKOUT_CONTROLLER = "Checkouts";
        public const string FAVORITES_CONTROLLER = "Favorites";
        public const string MY_ACCOUNT_CONTROLLER = "MyAccount";
        public const string INVENTORY_CONTROLLER = "Inventory";
        public const string SUGGEST_CONTROLLER = "Suggest";
        public const string ORDER_TEMPLATES_CONTROLLER = "OrderTemplates";
        public const string FREQUENTLY_PURCHASED_CONTROLLER = "FrequentPurchases";
        private const string ERROR_CONTROLLER = "Error";
        private const string LOCATOR_CONTROLLER = "Location";
        private const string WISH_LIST_CONTROLLER = "WishLists";
        private const string CHAT_CONTROLLER = "WAChat";
        private const string FAQ_CONTROLLER = "FAQ";
        
        /// <summary>
        /// Version placed in the URL as "/v2" unless a call passes another value, as EstimateTax
        /// does with 3.
        /// </summary>
        private const int DEFAULT_API_VERSION = 2;
        /// <summary>
        /// Limits both the run of repeated error-report calls in ClientAsyncRequest and the
        /// recursion depth of GetAccessCredentials.
        /// </summary>
        private const int MaxSubsequentErrorCalls = 5;
        /// <summary>
        /// ClientAsyncRequest starts at tryCount 0 and retries while tryCount is below this, so a
        /// retryable request makes at most five attempts.
        /// </summary>
        private const int MAX_RETRIES = 4;

        /// <summary>
        /// Selects which OAuthClient send method ClientAsyncRequest calls.
        /// </summary>
        private enum RequestType
        {
            Get,
            Put,
            Post,
            Delete
        }

        private CookieContainer _CookieContainer { get; set; }
        /// <summary>
        /// Created lazily on first read. SetupClient reads it, so the container exists by the end
        /// of construction and is the one passed to the handler service or the client.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get
            {
                if (this._CookieContainer == null)
                {
                    this._CookieContainer = new CookieContainer();

                    // Only when anonymous use is allowed is the container seeded with the saved
                    // cart-number cookie, so an anonymous user's requests carry that cookie from
                    // the first call.
                    if (App.AppConfig.AllowAnonymousUsage)
                    {
                        //use cart num cookie on each reqeust when the user can be anonymous
                        Cookie cookie = StorageHelper.GetCartNumberCookie();

                        if (cookie != null)
                        {
                            this._CookieContainer.Add(cookie);
                        }
                    }
                }

                return this._CookieContainer;
            }

            set
            {
                this._CookieContainer = value;
            }
        }

        public Uri BaseAddress => Client.BaseAddress;

        /// <summary>
        /// Takes effect only while the user is also logged in; ClientAsyncRequest then creates a
        /// new UserCredentialsGenerator for each attempt.
        /// </summary>
        public bool UseCredentialGenerator { get; set; }

        /// <summary>
        /// Static, so the repeated-error counter and last URL are shared across all ApiAccess
        /// instances. PreviousUrl is overwritten on every request that is not cut short by the
        /// error guard.
        /// </summary>
        private static int SubsequentErrorCalls = 0;
        private static string PreviousUrl = "";

        /// <summary>
        /// Lower-cases the theme before comparing; with DEBUGTHEME as declared this always yields
        /// the fixed host.
        /// </summary>
        public static string DEBUGURL => (DEBUGTHEME.ToLower() == "template1" ? "demostore.sites.vendor.example" : $"{DEBUGTHEME}.sites.vendor.example");

        /// <summary>
        /// The site string is passed straight to the OAuthClient, which also provides BaseAddress.
        /// </summary>
        public ApiAccess(string site)
        {
            this.Site = site;
            this.SetupClient(site);
        }

        /// <summary>
        /// Uses a platform handler from the dependency service when one is registered, built around
        /// this instance's cookie container; otherwise the client is built on the container
        /// directly. Both paths share the same container and app id and secret.
        /// </summary>
        void SetupClient(string site)
        {
            // The null-conditional returns null when no IHttpMessageHandlerService is registered,
            // which selects the fallback branch.
            System.Net.Http.HttpMessageHandler httpMessageHandler = DependencyService.Get<IHttpMessageHandlerService>()?.GetHandler(this.CookieContainer);
            if(httpMessageHandler != null)
            {
                this.Client = new OAuthClient(httpMessageHandler, App.AppConfig.AppId, App.AppConfig.AppSecret, site);
            }
            else
            {
                this.Client = new OAuthClient(this.CookieContainer, App.AppConfig.AppId, App.AppConfig.AppSecret, site);
            }

            

            // Lower-casing makes the prefix match case-insensitive; only matching sites get the
            // theme header, on every request made through this client.
            if(site.ToLower().StartsWith("p3431-"))
            {
                this.Client.DefaultRequestHeaders.Add("theme", DEBUGTHEME);
            }
        }

        /// <summary>
        /// Sends a HEAD request to the base address with redirects disabled and a 3-second timeout.
        /// Any exception, including the one HttpWebRequest raises for 4xx and 5xx replies, is
        /// logged and reported as false.
        /// </summary>
        public async Task<bool> IsValidConnection()
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(Client.BaseAddress) as HttpWebRequest;
                request.AllowAutoRedirect = false;
                request.Method = "HEAD";
                request.Timeout = 3000;

                if (Client.BaseAddress.Host.ToLower().StartsWith("p3431-"))
                {
                    request.Headers.Add("theme", DEBUGTHEME);
                }

                // Because auto-redirect is off, a redirect reply is returned here rather than
                // followed, so the status check below can see it.
                HttpWebResponse response = await request.GetResponseAsync() as HttpWebResponse;

                // HttpStatusCode.Redirect is 302, so this accepts 200 or any status from 302
                // through 399; for example 304 passes, while 301 and 204 return false.
                if (response.StatusCode == HttpStatusCode.OK || (response.StatusCode < HttpStatusCode.BadRequest && response.StatusCode >= HttpStatusCode.Redirect))
                {
                    return true;
                }
            }
            catch(Exception e)
            {
                e.LogInternal();
            }

            return false;
        }

        #region SEARCH

        /// <summary>
        /// The empty controller with method "Search" gives "{BaseApiPath}/v2/Search"; the search
        /// parameters go as the request body.
        /// </summary>
        public async Task<SearchReturnModel> Search(SearchItemsParams sParams)
        {
            return await Post<SearchReturnModel>("", "Search", null, sParams, null);
        }

        /// <summary>
        /// Item number is sent as an escaped query value: "Search/Item?itemNumber=…".
        /// </summary>
        public async Task<SkuDetailModel> GetSkuDetail(string itemNumber)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("itemNumber", itemNumber);

            return await Get<SkuDetailModel>("Search", "Item", queryParams);
        }

        #endregion

        #region PRICING

        public async Task<PriceDisplay> GetPriceForItem(string itemNumber)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("itemNumber", itemNumber);

            return await Get<PriceDisplay>("Pricing", "Item", queryParams);
        }

        /// <summary>
        /// The item numbers are posted as the request body rather than the query string.
        /// </summary>
        public async Task<IEnumerable<PriceDisplay>> GetPriceForItems(IEnumerable<string> itemNumbers)
        {
            return await Post<IEnumerable<PriceDisplay>>("Pricing", "Items", null, itemNumbers);
        }

        #endregion

        #region ITEM DETAIL
        public async Task<IEnumerable<SimpleSku>> GetItemAccessories(string itemid)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("ItemId", itemid);

            return await Get<IEnumerable<SimpleSku>>("Search", "Accessories", queryParams);
        }
        #endregion

        #region SITE SETTINGS
        public async Task<IEnumerable<ApiModels.Style>> GetStyles()
        {
            return await Get<IEnumerable<ApiModels.Style>>(SITES_CONTROLLER, "Styles");
        }

        /// <summary>
        /// A null categoryId is dropped by BuildApiUrl, so the call then sends only sortCats.
        /// bool.ToString yields "True" or "False".
        /// </summary>
        public async Task<IEnumerable<CategoryNode>> GetCategories(string categoryId = null, bool sortCategories = true)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("categoryId", categoryId);
            queryParams.Add("sortCats", sortCategories.ToString());

            return await Get<IEnumerable<CategoryNode>>(SITES_CONTROLLER, "Categories", queryParams);
        }

        public async Task<ApiModels.Settings> GetSiteSettings()
        {
            return await Get<ApiModels.Settings>(SITES_CONTROLLER, "Settings");
        }

        public async Task<IEnumerable<MobileAppBannerConfigModel>> GetHomePageBanners()
        {           
            return await Get<IEnumerable<MobileAppBannerConfigModel>>(SITES_CONTROLLER, "Banners");
        }

        public async Task<ResponseInfo> SubmitHelpFindPart(FindItHelpModel model)
        {
            return await Post<ResponseInfo>(SITES_CONTROLLER, "FindItHelp", null, model);
        }
        #endregion

        #region USERS
        public async Task<SimpleUser> GetUser()
        {
            return await this.Get<SimpleUser>(USERS_CONTROLLER, "User");
        }

        /// <summary>
        /// The explicit token is used only for the first attempt; any retry in ClientAsyncRequest
        /// falls back to the stored credentials.
        /// </summary>
        public async Task<SimpleUser> GetUser(IOAuthAccessCredentials token)
        {
            return await this.Get<SimpleUser>(USERS_CONTROLLER, "User", null, token);
        }

        public async Task<CreateAccountResponse> CreateAccount(CreateAccountModel model)
        {
            // Positional arguments: no query, the model as body, no token, and okToRetry false, so
            // a failure returns null after one attempt.
            return await this.Post<CreateAccountResponse>(USERS_CONTROLLER, "CreateAccount/v2", null, model, null, false);
        }

        public async Task<ResponseInfo<NewAccountDetails>> GetNewAccountDetails(string guid, string pin)
        {
            // Query parameters are built as a list of pairs here; Get accepts either this or a
            // dictionary since both are IEnumerable of key/value pairs.
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("guid", guid));
            queryParams.Add(new KeyValuePair<string, string>("pin", pin));

            return await this.Get<ResponseInfo<NewAccountDetails>>(USERS_CONTROLLER, "CreateAccount", queryParams);
        }

        public async Task<ResponseInfo<UserSetupResponse>> FinalizeAccount(NewAccountDetails model, string guid, string pin)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("guid", guid));
            queryParams.Add(new KeyValuePair<string, string>("pin", pin));

            return await this.Post<ResponseInfo<UserSetupResponse>>(USERS_CONTROLLER, "CreateAccount/finalize", queryParams, model);
        }

        public async Task<ResponseInfo> ResendCreateAccountEmail(ResendCreateAccountEmailModel model)
        {
            return await Post<ResponseInfo>(USERS_CONTROLLER, "ResendCreateAccountEmail/v2", null, model);
        }

        /// <summary>
        /// The guid goes through Delete's id parameter and becomes a path segment:
        /// "Users/CancelUserRegistration/{guid}".
        /// </summary>
        public async Task<ResponseInfo> CancelUserRegistration(string guid)
        {
            return await this.Delete<ResponseInfo>(USERS_CONTROLLER, "CancelUserRegistration", guid);
        }

        public async Task<ResponseInfo> ForgotPassword(string email)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("email", email));

            // The trailing slash stays in the path, giving "Users/ForgotPassword/v2/?email=…".
            return await Post<ResponseInfo>(USERS_CONTROLLER, "ForgotPassword/v2/", queryParams);
        }

        public async Task<ResponseInfo> ForgotPasswordPinTest(string pin, string guid)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("pin", pin));
            queryParams.Add(new KeyValuePair<string, string>("guid", guid));

            return await Get<ResponseInfo>(USERS_CONTROLLER, "ForgotPassword", queryParams);
        }

        public async Task<ResponseInfo> ResetPassword(string pin, string guid, string password)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("pin", pin));
            queryParams.Add(new KeyValuePair<string, string>("guid", guid));
            queryParams.Add(new KeyValuePair<string, string>("password", password));

            return await Put<ResponseInfo>(USERS_CONTROLLER, "ForgotPassword", queryParams);
        }
        #endregion

        #region CARTS
        /// <summary>
        /// Makes two requests: one to read the current cart number, then a post of the items to
        /// "Carts/{cartNumber}/Items". For cart 1234 with the default flag this is
        /// "Carts/1234/Items?additionalItems=True". The post is not retried.
        /// </summary>
        public async Task<IEnumerable<AddToCartResponse>> AddToCart(IEnumerable<CartItem> items, bool getAdditionalItems = true)
        {
            var cartNumber = await GetCartNumber();
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("additionalItems", getAdditionalItems.ToString()));

            var result = await Post<IEnumerable<AddToCartResponse>>(CART_CONTROLLER, $"{cartNumber.ToString()}/Items", queryParams, items, null, false);

            // Runs after the post returns, whether or not it succeeded; SaveCartCookie is async
            // void, so this method returns without waiting for storage to persist.
            this.SaveCartCookie();
            return result;
        }

        /// <summary>
        /// The cart number is the whole method segment, e.g. "Carts/42"; the cart cookie is saved
        /// afterwards.
        /// </summary>
        public async Task<ShopCart> GetCart(long cartNumber)
        {
            var cart = await Get<ShopCart>(CART_CONTROLLER, cartNumber.ToString());

            this.SaveCartCookie();

            return cart;
        }

        public async Task<ResponseInfo> ResetCart()
        {
            var result = await Put<ResponseInfo>(CART_CONTROLLER, "Reset");

            this.SaveCartCookie();

            return result;
        }

        /// <summary>
        /// Empty method gives "{BaseApiPath}/v2/Carts". With no connection or after the final
        /// failed attempt this returns default, 0.
        /// </summary>
        public async Task<long> GetCartNumber()
        {
            return await Get<long>(CART_CONTROLLER, "");
        }

        /// <summary>
        /// Asks the server for the line's price at a given quantity and unit, e.g.
        /// "Carts/Items/17/price?quantity=3&amp;uom=EA".
        /// </summary>
        public async Task<double> RepriceCartLine(ShopCartLineModel line)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("quantity", line.OrderQty.ToString());
            queryParams.Add("uom", line.PurchaseUOM);

            return await Get<double>(CART_CONTROLLER, $"Items/{line.ID.ToString()}/price", queryParams);
        }

        /// <summary>
        /// Delete appends the id, giving "Carts/Items/{lineUid}"; only one attempt is made.
        /// </summary>
        public async Task<ResponseInfo> DeleteCartLineItem(long lineUid)
        {
            return await Delete<ResponseInfo>(CART_CONTROLLER, "Items", id: lineUid, okToRetry: false);
        }

        public async Task<ResponseInfo> UpdateCartData(ShopCart cart)
        {
            return await Put<ResponseInfo>(CART_CONTROLLER, "Items", putObj: cart);
        }

        public async Task<ShipChargeModel> EstimateShipping(EstimateShippingModel shippingModel)
        {
            return await Post<ShipChargeModel>(CART_CONTROLLER, "EstimatedShipCharges", postObj: shippingModel);
        }

        /// <summary>
        /// The code is upper-cased before going into the path, so "save10" is sent as
        /// "Carts/Coupons/SAVE10".
        /// </summary>
        public async Task<CouponReturn> ApplyCoupon(string couponCode)
        {
            return await Put<CouponReturn>(CART_CONTROLLER, $"Coupons/{couponCode.ToUpper()}");
        }

        /// <summary>
        /// Returns false, the default for bool, when offline or after all attempts fail.
        /// </summary>
        public async Task<bool> DeleteCoupon()
        {
            return await Delete<bool>(CART_CONTROLLER, "Coupons");
        }

        public async Task<InventoryDisplayCheckoutModel> GetInventoryDetailFromCart(long lineUid)
        {
            return await Get<InventoryDisplayCheckoutModel>(CART_CONTROLLER, $"Items/{lineUid.ToString()}/inventory");
        }

        public async Task<CartSummaryModel> GetCartSummary()
        {
            return await Get<CartSummaryModel>(CART_CONTROLLER, "Summary");
        }

        /// <summary>
        /// Passes apiVersion 3, so the URL is "{BaseApiPath}/v3/Carts/estimatedtax" instead of v2.
        /// </summary>
        public async Task<TaxModel> EstimateTax(CheckoutTaxInfo taxInfo)
        {
            return await Post<TaxModel>(CART_CONTROLLER, "estimatedtax", postObj: taxInfo, apiVersion: 3);
        }
        #endregion

        #region CHECKOUTS
        public async Task<CheckoutModel> GetCheckout(long cartId)
        {
            return await Get<CheckoutModel>(CHECKOUT_CONTROLLER, cartId.ToString());
        }

        /// <summary>
        /// Posts to the bare "Checkouts" path without retry, then saves the cart cookie after the
        /// response returns.
        /// </summary>
        public async Task<FinishCheckoutResponse> FinishCheckout(FinishCheckoutInput checkoutInput)
        {
            var response = await Post<FinishCheckoutResponse>(CHECKOUT_CONTROLLER, "", null, checkoutInput, null, false);
            this.SaveCartCookie();
            return response;
        }

        /// <summary>
        /// Same flow as FinishCheckout but posted to "Checkouts/Approval".
        /// </summary>
        public async Task<FinishCheckoutResponse> SubmitForApproval(FinishCheckoutInput checkoutInput)
        {
            var response = await Post<FinishCheckoutResponse>(CHECKOUT_CONTROLLER, "Approval", null, checkoutInput, null, false);
            this.SaveCartCookie();
            return response;
        }

        public async Task<IEnumerable<ApprovalApproverDetailModel>> GetApprovers()
        {
            return await Get<IEnumerable<ApprovalApproverDetailModel>>(CHECKOUT_CONTROLLER, "Approvers");
        }

        /// <summary>
        /// Not retried; saves the cart cookie after the response returns, like the other checkout
        /// submissions.
        /// </summary>
        public async Task<ResponseInfo> SubmitApprovalRequestV2(ApprovalRequestV2 request)
        {
            var response = await Post<ResponseInfo>(CHECKOUT_CONTROLLER, "Approval/Request/V2", null, request, null, false);
            this.SaveCartCookie();
            return response;
        }

        public async Task<IEnumerable<CountryModel>> GetCountriesList()
        {
            return await Get<IEnumerable<CountryModel>>(CHECKOUT_CONTROLLER, "Countries");
        }

        public async Task<IEnumerable<CreditCardModel>> GetCheckoutAllowedCreditCards()
        {
            return await Get<IEnumerable<CreditCardModel>>(CHECKOUT_CONTROLLER, "AllowedCreditCards");
        }

        public async Task<IEnumerable<PickupLocations>> GetPickupLocations()
        {
            return await Get<IEnumerable<PickupLocations>>(CHECKOUT_CONTROLLER, "PickupLocations");
        }

        public async Task<IEnumerable<AddressInfo>> GetAllShipTosForCustomer()
        {
            return await Get<IEnumerable<AddressInfo>>(CHECKOUT_CONTROLLER, "ShippingAddresses");
        }

        public async Task<IEnumerable<ShipMethod>> GetAllShipMethods()
        {
            return await Get<IEnumerable<ShipMethod>>(CHECKOUT_CONTROLLER, "ShippingMethods");
        }
        #endregion

        #region FAVORITES
        /// <summary>
        /// No method segment, so the URL is just "{BaseApiPath}/v2/Favorites".
        /// </summary>
        public async Task<FavoritesReturnModel> GetFavoritesCategories()
        {
            return await Get<FavoritesReturnModel>(FAVORITES_CONTROLLER);
        }

        public async Task<IEnumerable<string>> GetFavoriteCategoriesForItem(string itemCode)
        {
            return await Get<IEnumerable<string>>(FAVORITES_CONTROLLER, $"Items/Cats", new Dictionary<string, string> { { "itemnumber", itemCode } });
        }

        /// <summary>
        /// Reuses the favorites endpoint with a categoryId filter and returns only its SkuDetails;
        /// yields null when the request returns null.
        /// </summary>
        public async Task<IEnumerable<SimpleSku>> GetFavoriteItems(long catId)
        {
            return (await Get<FavoritesReturnModel>(FAVORITES_CONTROLLER, queryParams: new Dictionary<string, string> { { "categoryId", catId.ToString() } }))?.SkuDetails;
        }

        public async Task<ResponseInfo> AddFavoritesCategory(FavoriteCategory category)
        {
            return await Post<ResponseInfo>(FAVORITES_CONTROLLER, postObj: category, okToRetry: false);
        }

        public async Task<ResponseInfo> UpdateFavoritesCategory(FavoriteCategory category)
        {
            // The category name is escaped before being used as a path segment.
            return await Put<ResponseInfo>(FAVORITES_CONTROLLER, method: Uri.EscapeDataString(category.CatName ?? ""), putObj: category, okToRetry: false);
        }

        public async Task<ResponseInfo> DeleteFavoritesCategory(FavoriteCategory category)
        {
            // Path is the escaped category name followed by its id, e.g.
            // "Favorites/My%20Tools/12".
            return await Delete<ResponseInfo>(FAVORITES_CONTROLLER, Uri.EscapeDataString(category.CatName ?? ""), id: category.CatId, okToRetry: false);
        }

        public async Task<ResponseInfo> AddToFavorites(long categoryId, string itemCode)
        {
            // Sends no body; the item number travels as the "itemnumber" query value, and the post
            // is not retried.
            return await Post<ResponseInfo>(FAVORITES_CONTROLLER, $"{categoryId.ToString()}/Items", new Dictionary<string, string> { { "itemnumber", itemCode } }, okToRetry: false);
        }

        public async Task<ResponseInfo> RemoveFromFavorites(long categoryId, string itemCode)
        {
            return await Delete<ResponseInfo>(FAVORITES_CONTROLLER, $"{categoryId.ToString()}/Items", queryParams: new Dictionary<string, string> { { "itemNumber", itemCode } }, okToRetry: false);
        }
        #endregion

        #region INVENTORY
        /// <summary>
        /// Cart defaults to the string "0"; all three values go into the query and empty ones are
        /// dropped by BuildApiUrl.
        /// </summary>
        public async Task<ApiModels.InventoryDetailModel> GetInventoryDetail(string inventoryId, string partNumber, string cart = "0")
        {
            return await Get<ApiModels.InventoryDetailModel>(INVENTORY_CONTROLLER, "Detail", new Dictionary<string, string> { { "inventoryId", inventoryId }, { "partNumber", partNumber }, { "cart", cart } });
        }
        #endregion

        #region MY ACCOUNT
        public async Task<MyAccountCurrentWebStatementModel> GetCurrentStatement()
        {
            return await Get<MyAccountCurrentWebStatementModel>(MY_ACCOUNT_CONTROLLER, "CurrentWebStatement");
        }

        public async Task<MyAccountAcctInfoModel> GetAccountInfo()
        {
            return await Get<MyAccountAcctInfoModel>(MY_ACCOUNT_CONTROLLER, "Profile");
        }

        public async Task<ResponseInfo> SetCustomerCode(string customerCode)
        {
            return await Put<ResponseInfo>(MY_ACCOUNT_CONTROLLER, $"CustomerCode/{customerCode}");
        }

        public async Task<SalesRepModel> GetSalesreps()
        {
            return await Get<SalesRepModel>(MY_ACCOUNT_CONTROLLER, "Salesreps");
        }

        public async Task<ResponseInfo> SelectSalesRep(string salesRepId, string customerId)
        {
            // A dictionary rejects duplicate keys on Add, but here the two keys differ.
            return await Put<ResponseInfo>(MY_ACCOUNT_CONTROLLER, "Salesreps/select", new Dictionary<string, string>() { { "salesRepId", salesRepId }, { "customerId", customerId } });
        }

        public async Task<MyAccountInfo> GetMyAccountInfo()
        {
            return await Get<MyAccountInfo>(MY_ACCOUNT_CONTROLLER, "Info");
        }

        public async Task<ResponseInfo> SetAccountInfo(MyAccountProfileUpdateModel profileInfo)
        {
            return await Put<ResponseInfo>(MY_ACCOUNT_CONTROLLER, "Profile", putObj: profileInfo);
        }

        /// <summary>
        /// Month and year are sent as plain integer strings, e.g.
        /// "Headers/Quote?month=3&amp;year=2022".
        /// </summary>
        public async Task<IEnumerable<OrderInfo>> GetQuoteHeaders(int month, int year)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("month", month.ToString());
            queryParams.Add("year", year.ToString());

            return await Get<IEnumerable<OrderInfo>>(MY_ACCOUNT_CONTROLLER, "Headers/Quote", queryParams);
        }

        public async Task<IEnumerable<OrderInfo>> GetCompanyOrderHeaders(int month, int year)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("month", month.ToString());
            queryParams.Add("year", year.ToString());

            return await Get<IEnumerable<OrderInfo>>(MY_ACCOUNT_CONTROLLER, "Headers/order", queryParams);
        }

        public async Task<IEnumerable<OrderCartSummary>> GetMyOrderHeaders(int month, int year)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("month", month.ToString());
            queryParams.Add("year", year.ToString());

            return await Get<IEnumerable<OrderCartSummary>>(MY_ACCOUNT_CONTROLLER, "Headers/MyOrders", queryParams);
        }

        public async Task<IEnumerable<InvoiceHeaderModel>> GetInvoiceHeaders(int month, int year)
        {
            var queryParams = new Dictionary<string, string>();
            queryParams.Add("month", month.ToString());
            queryParams.Add("year", year.ToString());

            return await Get<IEnumerable<InvoiceHeaderModel>>(MY_ACCOUNT_CONTROLLER, "Headers/Invoice", queryParams);
        }

        public async Task<OpenBackorderViewModel> GetBackorders()
        {
            return await Get<OpenBackorderViewModel>(MY_ACCOUNT_CONTROLLER, "Backorders");
        }

        /// <summary>
        /// The order number is inserted into the path without escaping, between "Detail/Order/" and
        /// "/V2".
        /// </summary>
        public async Task<OrderViewModel> GetOrderDetailV2(string orderNumber)
        {
            return await Get<OrderViewModel>(MY_ACCOUNT_CONTROLLER, $"Detail/Order/{orderNumber}/V2");
        }

        public async Task<MyAccountInvoiceViewModel> GetInvoiceDetail(string invoiceNumber)
        {
            return await Get<MyAccountInvoiceViewModel>(MY_ACCOUNT_CONTROLLER, $"Detail/Invoice/{invoiceNumber}");
        }

        public async Task<OrderViewModel> GetQuoteDetailV2(string quoteNumber)
        {
            return await Get<OrderViewModel>(MY_ACCOUNT_CONTROLLER, $"Detail/Quote/{quoteNumber}/V2");
        }

        public async Task<ResponseInfo> SubmitQuoteForPurchase(QuoteSubmissionModel model)
        {
            return await Post<ResponseInfo>(MY_ACCOUNT_CONTROLLER, "Detail/Quote/", postObj: model, okToRetry: false);
        }

        public async Task<IEnumerable<OrderTrackingDataModel>> TrackOrder(string orderIdentifier)
        {
            return await Get<IEnumerable<OrderTrackingDataModel>>(MY_ACCOUNT_CONTROLLER, "TrackOrder", new Dictionary<string, string>() { { "orderIdentifier", orderIdentifier } });
        }

        public async Task<CartDetailModel> GetCartDetail(long cartNumber)
        {
            return await Get<CartDetailModel>(MY_ACCOUNT_CONTROLLER, $"Detail/Cart/{cartNumber.ToString()}");
        }

        public async Task<ResponseInfo> ExpediteOrder(ExpediteRequestInfo requestInfo)
        {
            return await Post<ResponseInfo>(MY_ACCOUNT_CONTROLLER, "Expedite", postObj: requestInfo, okToRetry: false);
        }
        #endregion

        #region SUGGEST
        public async Task<SearchPreviewModel> GetSearchPreview(string query)
        {
            return await Get<SearchPreviewModel>(SUGGEST_CONTROLLER, "Preview", new Dictionary<string, string> { { "query", query } });
        }

        public async Task<SearchPreviewModel> GetAutoComplete(string query)
        {
            // Not retried, unlike GetSearchPreview, so a failure returns null after one attempt.
            return await Get<SearchPreviewModel>(SUGGEST_CONTROLLER, "AutoComplete", new Dictionary<string, string> { { "query", query } }, okToRetry: false);
        }
        #endregion
        
        #region ORDER TEMPLATES
        public async Task<IEnumerable<OrderTemplateHeader>> GetOrderTemplates()
        {
            return await Get<IEnumerable<OrderTemplateHeader>>(ORDER_TEMPLATES_CONTROLLER);
        }

        public async Task<OrderTemplateDetailModel> GetOrderTemplate(long id, int historyPeriod)
        {
            // Both the template id and history period become path segments:
            // "OrderTemplates/Detail/{id}/{historyPeriod}".
            return await Get<OrderTemplateDetailModel>(ORDER_TEMPLATES_CONTROLLER, $"Detail/{id.ToString()}/{historyPeriod.ToString()}");
        }

        public async Task<ResponseInfo> AddOrderTemplateItemsToCart(IEnumerable<OrderTemplateAddCartItem> items)
        {
            return await Post<ResponseInfo>(ORDER_TEMPLATES_CONTROLLER, "AddToCart", null,  items, null, false);
        }

        /// <summary>
        /// The id goes in the query and the item list as the body; not retried.
        /// </summary>
        public async Task<OrderTemplateQuickCheckoutSummary> GetOrderTemplateQuickCheckoutSummary(long id, IEnumerable<OrderTemplateItemDetail> items)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("id", id.ToString()));
            return await Post<OrderTemplateQuickCheckoutSummary>(ORDER_TEMPLATES_CONTROLLER, "QuickCheckout", queryParams, items, null, false);
        }

        public async Task<ResponseInfo> SubmitOrderTemplateQuickCheckout(long cartNumber, string pONumber)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("cartNumber", cartNumber.ToString()));
            queryParams.Add(new KeyValuePair<string, string>("poNumber", pONumber));

            return await Put<ResponseInfo>(ORDER_TEMPLATES_CONTROLLER, "QuickCheckout", queryParams, okToRetry:false);
        }
        
        /// <summary>
        /// Declared async void, so callers cannot await it or see its result; the delete keeps the
        /// default retry setting.
        /// </summary>
        public async void CancelOrderTemplateQuickCheckout(long cartNumber)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("cartNumber", cartNumber.ToString()));

            await Delete<ResponseInfo>(ORDER_TEMPLATES_CONTROLLER, "QuickCheckout", queryParams: queryParams);
        }
        #endregion

        #region FREQUENTLY PURCHASED
        public async Task<IEnumerable<SimpleSku>> GetFrequentlyPurchased()
        {
            return await Get<IEnumerable<SimpleSku>>(FREQUENTLY_PURCHASED_CONTROLLER);
        }

        #endregion

        #region ERROR REPORTING
        /// <summary>
        /// Async void with no retry; the error-loop guard in ClientAsyncRequest applies to the URL
        /// this builds.
        /// </summary>
        public async void SendException(AppExceptionModel exception)
        {
            await Post<ResponseInfo>(ERROR_CONTROLLER, postObj: exception, okToRetry: false);
        }
        #endregion

        #region LOCATIONS
        /// <summary>
        /// Empty method gives "Location?searchAddress=…&amp;maxDistance=…"; the address is escaped
        /// as a query value.
        /// </summary>
        public async Task<IEnumerable<BranchLocatorModel>> GetDealerLocations(string address, long maxDistance)
        {
            return await Get<IEnumerable<BranchLocatorModel>>(LOCATOR_CONTROLLER, "", new Dictionary<string, string> { { "searchAddress", address }, { "maxDistance", maxDistance.ToString() } });
        }

        #endregion

        #region WISH LISTS
        public async Task<IEnumerable<WishListHeader>> GetAllWishLists()
        {
            return await Get<IEnumerable<WishListHeader>> (WISH_LIST_CONTROLLER);
        }

        public async Task<WishListModel> GetWishList(long id)
        {
            return await Get<WishListModel>(WISH_LIST_CONTROLLER, id.ToString());
        }

        public async Task<ResponseInfo> CreateWishList(WishListModel model)
        {
            return await Post<ResponseInfo>(WISH_LIST_CONTROLLER, postObj: model, okToRetry: false);
        }

        public async Task<ResponseInfo> SaveWishList(WishListModel wishList)
        {
            return await Put<ResponseInfo>(WISH_LIST_CONTROLLER, putObj: wishList);
        }

        public async Task<ResponseInfo> DeleteWishList(long id)
        {
            return await Delete<ResponseInfo>(WISH_LIST_CONTROLLER, id.ToString(), okToRetry: false);
        }

        public async Task<ResponseInfo> RenameWishList(long id, string name)
        {
            // The name is escaped before going into the path, so characters such as "/" or "?"
            // do not change the URL.
            return await Put<ResponseInfo>(WISH_LIST_CONTROLLER, $"{id.ToString()}/{Uri.EscapeDataString(name ?? "")}");
        }

        public async Task<IEnumerable<ResponseInfo>> AddItemsToWishList(long id, IEnumerable<WishListItem> items)
        {
            return await Post<IEnumerable<ResponseInfo>>(WISH_LIST_CONTROLLER, $"{id.ToString()}/items", postObj: items, okToRetry: false);
        }

        /// <summary>
        /// Uses a list so the same key can repeat: ids 5 and 9 give
        /// "WishLists/{id}/items?itemIds=5&amp;itemIds=9". A dictionary would throw on the second
        /// Add.
        /// </summary>
        public async Task<ResponseInfo> RemoveItemsFromWishList(long id, IEnumerable<long> itemIds)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            foreach(var itemId in itemIds)
            {
                queryParams.Add(new KeyValuePair<string, string>("itemIds", itemId.ToString()));
            }

            return await Delete<ResponseInfo>(WISH_LIST_CONTROLLER, $"{id.ToString()}/items", queryParams: queryParams, okToRetry: false);
        }

        public async Task<ResponseInfo> SubmitWishListForQuote(WishListQuoteModel quoteModel)
        {
            return await Post<ResponseInfo>(WISH_LIST_CONTROLLER, "Quote", postObj: quoteModel, okToRetry: false);
        }

        public async Task<IEnumerable<SimpleSku>> WishListItemSearch(string keyword)
        {
            var queryParams = new List<KeyValuePair<string, string>>();
            queryParams.Add(new KeyValuePair<string, string>("keyword", keyword));

            return await Get<IEnumerable<SimpleSku>>(WISH_LIST_CONTROLLER, "ItemSearch", queryParams);
        }
        #endregion

        #region CHAT
        public async Task<WAChatUserInfo> GetChatUser()
        {
            return await Get<WAChatUserInfo>(CHAT_CONTROLLER, "UserInfo");
        }
        #endregion

        #region FAQs

        public async Task<IEnumerable<AppFAQModel>> GetFAQs()
        {
            return await Get<IEnumerable<AppFAQModel>>(FAQ_CONTROLLER);
        }

        #endregion

        /// <summary>
        /// Asks the underlying client to cancel its in-flight requests.
        /// </summary>
        public void CancelAllRequests()
        {
            this.Client.CancelPendingRequests();
        }

        /// <summary>
        /// Async void, so callers continue at once; it passes this instance to the storage helper,
        /// then persists storage.
        /// </summary>
        private async void SaveCartCookie()
        {
            StorageHelper.SetCartNumberCookie(this);

            await SolriDex.Helpers.StorageHelper.PersistStorage();
        }

        /// <summary>
        /// Parameter is named versionOverride here and apiVersion in the other helpers, but it
        /// fills the same version slot of the URL.
        /// </summary>
        private async Task<T> Get<T>(string controller = "", string method = "", IEnumerable<KeyValuePair<string, string>> queryParams = null, IOAuthAccessCredentials token = null, bool okToRetry = true, int versionOverride = DEFAULT_API_VERSION)
        {
            return await this.ClientAsyncRequest<T>(RequestType.Get, BuildApiUrl(controller, method, queryParams, versionOverride), null, token, okToRetry);
        }

        private async Task<T> Post<T>(string controller = "", string method = "", IEnumerable<KeyValuePair<string, string>> queryParams = null, object postObj = null, IOAuthAccessCredentials token = null, bool okToRetry = true, int apiVersion = DEFAULT_API_VERSION)
        {
            return await this.ClientAsyncRequest<T>(RequestType.Post, BuildApiUrl(controller, method, queryParams, apiVersion), postObj, token, okToRetry);
        }

        private async Task<T> Put<T>(string controller = "", string method = "", IEnumerable<KeyValuePair<string, string>> queryParams = null, object putObj = null, IOAuthAccessCredentials token = null, bool okToRetry = true, int apiVersion = DEFAULT_API_VERSION)
        {
            return await this.ClientAsyncRequest<T>(RequestType.Put, BuildApiUrl(controller, method, queryParams, apiVersion), putObj, token, okToRetry);
        }

        /// <summary>
        /// When id is given it is appended as an extra path segment with ToString, e.g. method
        /// "Items" and id 17 become "Items/17". Delete sends no body.
        /// </summary>
        private async Task<T> Delete<T>(string controller, string method, object id = null, IEnumerable<KeyValuePair<string, string>> queryParams = null, IOAuthAccessCredentials token = null, bool okToRetry = true, int apiVersion = DEFAULT_API_VERSION)
        {
            return await this.ClientAsyncRequest<T>(RequestType.Delete, BuildApiUrl(controller, id == null ? method : method + "/" + id.ToString(), queryParams, apiVersion), null, token, okToRetry);
        }

        /// <summary>
        /// Returns default(T) when there is no internet access, when the error guard trips, or when
        /// every attempt fails. Failures retry recursively with an increasing delay, and exceptions
        /// are logged only when no retry follows.
        /// </summary>
        private async Task<T> ClientAsyncRequest<T>(RequestType type, string url, object data = null, IOAuthAccessCredentials token = null, bool okToRetry = true, int tryCount = 0)
        {
            bool doRetry = false;

            // Guards against a loop of error reports: each back-to-back repeat of the v2 Error URL
            // bumps the counter. Once it has reached 5, the next repeat returns default without
            // sending and resets both fields. A successful response resets the counter to 0.
            if (url.InvariantEquals($"/api/v{DEFAULT_API_VERSION}/Error") && PreviousUrl == url)
            {
                if (MaxSubsequentErrorCalls <= ApiAccess.SubsequentErrorCalls++)
                {
                    ApiAccess.SubsequentErrorCalls = 0;
                    ApiAccess.PreviousUrl = "";
                    return default(T);
                }
            }

            // Set before the connectivity check, so a request skipped for lack of network still
            // counts as the previous URL.
            PreviousUrl = url;

            T returnObj = default(T);

            // Without internet access nothing is sent and no retry happens; the method falls
            // through and returns default.
            if(Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    // An explicit token wins; otherwise stored tokens are used, or new ones are
                    // fetched if either token is missing.
                    var accessCredentials = token ?? GetAccessCredentials();

                    OAuthClientResponse responseInfo = null;


                    // A fresh generator is made per attempt, and only when both the flag and the
                    // logged-in state hold.
                    var userCredGen = this.UseCredentialGenerator && SolriDex.Helpers.StorageHelper.GetIsLoggedIn() ? new UserCredentialsGenerator() : null;

                    switch (type)
                    {
                        case RequestType.Get:
                            responseInfo = await this.Client.GetAsync(url, accessCredentials, true, userCredGen);
                            break;

                        case RequestType.Put:
                            responseInfo = await this.Client.PutAsync(url, data, accessCredentials, true, userCredGen);
                            break;

                        case RequestType.Post:
                            responseInfo = await this.Client.PostAsync(url, data, accessCredentials, true, userCredGen);
                            break;

                        case RequestType.Delete:
                            responseInfo = await this.Client.DeleteAsync(url, accessCredentials, true, userCredGen);
                            break;
                    }

                    // A null response and a response without a message are both treated as
                    // retryable failures.
                    if (responseInfo != null)
                    {
                        // New credentials are stored before the status check, so a refreshed token
                        // is kept even if this response then fails.
                        if (responseInfo.AccessCredentials != null)
                        {
                            HandleCredentialResponse(responseInfo.AccessCredentials);
                        }

                        if (responseInfo.ClientResponseMessage != null)
                        {
                            // A non-success status throws HttpRequestException, which lands in the
                            // catch below and is retried if allowed.
                            responseInfo.ClientResponseMessage.EnsureSuccessStatusCode();

                            returnObj = await responseInfo.ClientResponseMessage.GetResponseObject<T>();
                            ApiAccess.SubsequentErrorCalls = 0;
                        }
                        else
                        {
                            // A response without a message does not count toward the logged
                            // failures; once retries run out it simply yields default.
                            if (okToRetry && tryCount < MAX_RETRIES)
                            {
                                doRetry = true;
                            }
                        }
                    }
                    else
                    {
                        if (okToRetry && tryCount < MAX_RETRIES)
                        {
                            doRetry = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // With okToRetry false or after the fourth retry, the exception is logged
                    // instead.
                    if (okToRetry && tryCount < MAX_RETRIES)
                    {
                        doRetry = true;
                    }
                    else
                    {
                        // Only the part before "?" is logged, so query values are kept out of the
                        // log.
                        ex.Log("ApiAccess", "ClientAsyncRequest", $"RequestType: {type.ToString()}, URL: {url.Split('?')[0]}");
                    }
                }


                if (doRetry)
                {
                    // The delay uses the count before incrementing: waits of 0, 150, 300 and 450
                    // ms precede attempts 2 through 5.
                    await Task.Delay(150 * tryCount);
                    // Retries pass default credentials, so later attempts use stored tokens rather
                    // than any token the caller supplied. The retried call also runs the error
                    // guard and updates PreviousUrl.
                    returnObj = await ClientAsyncRequest<T>(type, url, data, default(IOAuthAccessCredentials), okToRetry, ++tryCount);
                }
            }

            return returnObj;
        }

        /// <summary>
        /// Writes and persists tokens only when nothing is stored or either token differs, so
        /// repeated identical tokens cause no storage write. Being async void, callers do not wait
        /// for persistence.
        /// </summary>
        private async void HandleCredentialResponse(IOAuthAccessCredentials credentials)
        {
            var current = SolriDex.Helpers.StorageHelper.GetAccessTokens();

            if (current == null || current.AccessToken != credentials.AccessToken || current.RefreshToken != credentials.RefreshToken)
            {
                SolriDex.Helpers.StorageHelper.SetAccessTokens(credentials);

                await SolriDex.Helpers.StorageHelper.PersistStorage();
            }
        }

        /// <summary>
        /// Synchronous call to the client; a null result or one without IsSuccess yields an empty
        /// OAuthAccessCredentials object, so this never returns null.
        /// </summary>
        public IOAuthAccessCredentials GetAccessToken(IUserCredentials credentials)
        {
            var results = Client.GetAccessToken(credentials);

            IOAuthAccessCredentials accessCredentials = results?.IsSuccess == true ? results.AccessCredentials : null;

            return accessCredentials ?? new OAuthAccessCredentials();
        }
        /// <summary>
        /// Returns stored tokens when both are present. Otherwise it requests new ones with empty
        /// user credentials and stores them if both come back non-empty; if not, it calls itself
        /// again.
        /// </summary>
        private IOAuthAccessCredentials GetAccessCredentials(int tries = 0)
        {
            var accessCredentials = SolriDex.Helpers.StorageHelper.GetAccessTokens();

            // Stored credentials missing either token are treated the same as none stored.
            if (accessCredentials == null || accessCredentials.AccessToken == null || accessCredentials.RefreshToken == null)
            {
                accessCredentials = GetAccessToken(new ApiModels2.Helpers.UserCredentials());

                // GetAccessToken never returns null, so a failed fetch shows up here as empty
                // token strings.
                if (accessCredentials != null && !accessCredentials.AccessToken.IsNullOrEmpty() && !accessCredentials.RefreshToken.IsNullOrEmpty())
                {
                    HandleCredentialResponse(accessCredentials);
                }
                else
                {
                    // Calls with tries 0 through 6 each re-read storage and fetch again, up to
                    // seven fetches; the last result is returned even if its tokens are empty.
                    if (tries <= MaxSubsequentErrorCalls)
                    {
                        accessCredentials = this.GetAccessCredentials(++tries);
                    }
                }
            }

            return accessCredentials;
        }

        /// <summary>
        /// Example: controller "Carts", method "Items/17/price", params quantity=3 and uom=EA,
        /// version 2 give "{BaseApiPath}/v2/Carts/Items/17/price?quantity=3&amp;uom=EA". Controller
        /// and method are inserted unescaped; only query values are escaped.
        /// </summary>
        private string BuildApiUrl(string controller, string method, IEnumerable<KeyValuePair<string, string>> queryParams, int apiVersion)
        {
            // BaseApiPath comes from app config, and the host comes from the client's base
            // address.
            var url = string.Format("{0}/v{1}", App.AppConfig.BaseApiPath, apiVersion);

            if (!controller.IsNullOrEmpty())
                url += "/" + controller;

            if (!method.IsNullOrEmpty())
                url += "/" + method;

            // Any non-null collection adds "?", so an empty collection leaves the URL ending in
            // "?".
            if (queryParams != null)
            {
                var queryString = "";

                foreach (var queryParam in queryParams)
                {
                    // A separator is added before every pair after the first, even when the
                    // previous pair was skipped for an empty value.
                    if (queryString.Length > 0)
                        queryString += "&";

                    // A pair with a null or empty value contributes no "key=" text; keys are
                    // appended as given, without escaping.
                    if (!queryParam.Value.IsNullOrEmpty())
                    {
                        queryString += queryParam.Key + "=" + Uri.EscapeDataString(queryParam.Value);
                    }
                }

                url += "?" + queryString;
            }

            return url;
        }
    }
}
