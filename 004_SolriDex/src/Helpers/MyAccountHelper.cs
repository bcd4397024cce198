using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Models;
using Xamarin.Forms;
using SolriDex.Helpers.Storage;

namespace SolriDex.Helpers
{
    public static class MyAccountHelper
    {
        /// <summary>
        /// build a list of dates starting in the current month going back 12 months
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<DatePickerItem> BuildDateList()
        {
            // Now is read twice; across a month or year boundary the two reads can disagree.
            int curMonth = DateTime.Now.Month;
            int curYear = DateTime.Now.Year;

            var ret = new List<DatePickerItem>();
            // Produces 12 entries, newest first. Example: starting at March 2024, the list runs
            // from March 2024 down to April 2023.
            while (ret.Count() < 12)
            {
                ret.Add(new DatePickerItem(curYear, curMonth--));

                // Wraps from January back to December of the year before.
                if (curMonth <= 0)
                {
                    curMonth = 12;
                    curYear--;
                }                
            }

            return ret;            
        }

        /// <summary>
        /// attempts to build a link that will bring up a carrier's tracking page
        /// tests on UPS's page and iOS were successful
        /// had issues with Fedex's
        /// </summary>
        /// <param name="carrier"></param>
        /// <param name="trackingNo"></param>
        /// <returns></returns>
        internal static string BuildTrackingLink(string carrier, string trackingNo)
        {
            string url = "";

            if (!trackingNo.IsNullOrEmpty())
            {
                // A "1Z" prefix marks the number as UPS regardless of carrier; carrier must not be
                // null when the prefix is absent.
                if (trackingNo.ToUpper().StartsWith("1Z") || carrier.ToUpper().Contains("UPS") || carrier.ToUpper().Contains("UNITED PARCEL SERVICE"))
                {
                    url = $"http://wwwapps.ups.com/WebTracking/processInputRequest?HTMLVersion=5.0&loc=en_US&Requester=UPSHome&tracknum={trackingNo.Trim().ToUpper()}&AgreeToTermsAndConditions=yes&ignore=&track.x=6&track.y=2";
                }
                else if (carrier.ToUpper().Contains("FEDEX") || carrier.ToUpper().Contains("FEDERAL EXPRESS"))
                {
                    url = $"http://www.fedex.com/Tracking?cntry_code=us&tracknumber_list={trackingNo.Trim().ToUpper()}&language=english";
                }
            }

            // Returns an empty string for an empty tracking number or an unrecognised carrier.
            return url;
        }

        /// <summary>
        /// gets a favorites category's skus
        /// if connected to the internet, it will call the API to get the skus and avoid potential sync issues with the local storage
        /// if not connected to the wifi, it will pull them from the database
        /// </summary>
        /// <param name="catId"></param>
        /// <returns></returns>
        internal static async Task<IEnumerable<SimpleSku>> GetFavoriteItems(long catId)
        {
            // Uses the API only when full internet access is reported; a limited or captive
            // network falls back to local storage.
            if(Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return await ApiHelper.CurrentAccess.GetFavoriteItems(catId);
            else
            {
                var helper = new FavoritesCategoryStorageHelper();
                return helper.GetSkus(catId);
            }
        }

        /// <summary>
        /// gets a user's favorite categories
        /// if connected to internet, it will call the API
        /// if not connected to the internet, it will pull them from the database
        /// </summary>
        /// <returns></returns>
        internal static async Task<FavoritesReturnModel> GetFavoritesCategories(bool forceSynced = false)
        {
            // With forceSynced set, the local copy is used even when online.
            if(!forceSynced && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return await ApiHelper.CurrentAccess.GetFavoritesCategories();
            else
            {
                var helper = new FavoritesCategoryStorageHelper();
                return new FavoritesReturnModel() { FavoritesCategories = helper.GetAll() };
            }
        }

        /// <summary>
        /// inserts an item row into a grid
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="itemCode"></param>
        /// <param name="qty"></param>
        /// <param name="price"></param>
        /// <param name="description"></param>
        internal static void InsertItemRow(Grid grid, string itemCode, string qty, string price, string description, Command clickCommand = null)
        {
            // take current count, the count will represent the next appendable row through out this function, starting with the immediate next row after the defaults and content spacer
            int rowIndex = grid.RowDefinitions.Count();

            grid.Children.Add(new Label
            {
                Text = itemCode,
                VerticalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 12,
                Margin = new Thickness(10, 0, 0, 0)
            }, 0, rowIndex);

            grid.Children.Add(new Label
            {
                Text = qty,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12
            }, 1, rowIndex);

            grid.Children.Add(new Label
            {
                Text = price,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 12,
                Margin = new Thickness(0,0,10,0)
            }, 2, rowIndex);

            // add row for partno and description
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = 25
            });

            // description
            var lblDescription = new Label
            {
                Text = description,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, -5, 10, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 10,
            };
            // The description sits in the 25-high row added just above and spans the three text
            // columns.
            grid.Children.Add(lblDescription, 0, rowIndex + 1);
            Grid.SetColumnSpan(lblDescription, 3);

            // add one more row for line sep, spacing
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = 15
            });

            // if the command is present, then there should be a second row added to make height consistent with a normal item row, (also to make insertion easier if handled elsewhere using index values)
            if(clickCommand != null)
            {
                var image = new Image
                {
                    Source = "angleDown.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    Opacity = .5,
                    Rotation = -90,
                    Margin = new Thickness(0, 0, 5, 0),
                };
                // The chevron goes in the fourth column and spans the item and description rows.
                grid.Children.Add(image, 3, rowIndex);
                Grid.SetRowSpan(image, 2);

                // error when binding the command to a label that is not directly parented to a content view
                // could've put the 2nd dummy row, but if there's a label for the first row anyway, there should be a way to add a click event to it w/o extra modification
                var cv = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // This transparent view covers both rows and all four columns, so a tap anywhere
                // on the item runs the command.
                grid.Children.Add(cv, 0, rowIndex);
                Grid.SetColumnSpan(cv, 4);
                Grid.SetRowSpan(cv, 2);
                cv.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = clickCommand
                });
            }

            // Moves past the description row and spacer row to the row that holds the separator
            // line.
            rowIndex += 2; // next row index
            // horizontal row for line sep
            var hrRow = new Controls.Interface.HorizontalRow();
            grid.Children.Add(hrRow, 0, rowIndex);
            Grid.SetColumnSpan(hrRow, 4);

            // add one more row for line sep, spacing
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = 1
            });
        }

        /// <summary>
        /// if connected to the internet, it will call the API to get the order templates and avoid potential sync issues with the local storage
        /// if not connected to the wifi, it will pull them from the database
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<OrderTemplateHeader>> GetOrderTemplates(bool forceSynced = false)
        {
            if (!forceSynced && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return await ApiHelper.CurrentAccess.GetOrderTemplates();
            else
            {
                var helper = new OrderTemplateStorageHelper();
                // Offline results are sorted by name; online results keep whatever order the API
                // returns.
                return helper.GetAll()?.OrderBy(t => t.Name);
            }
        }

        /// <summary>
        /// if connected to the internet, it will call the API to get the order template and avoid potential sync issues with the local storage
        /// if not connected to the wifi, it will pull them from the database
        /// </summary>
        /// <returns></returns>
        public static async Task<OrderTemplateDetailModel> GetOrderTemplate(long id, int history = 30)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return await ApiHelper.CurrentAccess.GetOrderTemplate(id, history);
            else
            {
                var helper = new OrderTemplateDetailStorageHelper();
                // The offline lookup is by id only; history applies only to the API call.
                return helper.Get(id.ToString());
            }
        }

        /// <summary>
        /// if connected to the internet, it will call the API to get the order templates and avoid potential sync issues with the local storage
        /// if not connected to the wifi, it will pull them from the database
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<WishListHeader>> GetWishLists(bool forceSynced = false)
        {
            if (!forceSynced && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return await ApiHelper.CurrentAccess.GetAllWishLists();
            else
            {
                var helper = new WishListHeaderStorageHelper();
                // Returns null when local storage returns null.
                return helper.GetAll()?.OrderBy(w => w.Name);
            }
        }

        /// <summary>
        /// if connected to the internet, it will call the API to get the wish list and avoid potential sync issues with the local storage
        /// if not connected to the wifi, it will pull them from the database
        /// </summary>
        /// <returns></returns>
        public static async Task<WishListModel> GetWishList(WishListHeader header)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return await ApiHelper.CurrentAccess.GetWishList(header.Id);
            else
            {
                var helper = new WishListModelStorageHelper();
                var wl = helper.Get(header.Id.ToString());
                // The stored model's Header is replaced by the caller's header; this would throw
                // if nothing is stored for that id.
                wl.Header = header;
                return wl;
            }
        }

        /// <summary>
        /// if connected to the internet, it will call the API to get the prices and avoid potential sync issues with the local storage
        /// if not connected to the wifi, it will pull them from the database
        /// </summary>
        /// <returns></returns>
        internal static async Task<IEnumerable<PriceDisplay>> GetPriceForWishListItems(IEnumerable<string> partNos)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return await ApiHelper.CurrentAccess.GetPriceForItems(partNos);
            else
            {
                var helper = new WishListPriceDisplayStorageHelper();
                return helper.GetPricesByPartNumbers(partNos);
            }
        }

        /// <summary>
        /// if connected to the internet, it will call the API to get the prices and avoid potential sync issues with the local storage
        /// if not connected to the wifi, it will pull them from the database
        /// </summary>
        /// <returns></returns>
        internal static async Task<IEnumerable<PriceDisplay>> GetPriceForFavoriteItems(IEnumerable<string> partNos)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                return await ApiHelper.CurrentAccess.GetPriceForItems(partNos);
            else
            {
                var helper = new FavoritesPriceDisplayStorageHelper();
                return helper.GetPricesByPartNumbers(partNos);
            }
        }
        
        /// <summary>
        /// checks if there are any issues with the quick checkout orders while it is in a cart state
        /// </summary>
        /// <param name="summary"></param>
        /// <returns></returns>
        public static bool CanProcessQuickCheckout(OrderTemplateQuickCheckoutSummary summary, Action<string> cancelFunc)
        {
            // check min
            if(summary.MinimumOrderValueResponse != null && !summary.MinimumOrderValueResponse.IsSuccess)
            {
                cancelFunc.Invoke(summary.MinimumOrderValueResponse.ErrorInfo);
                return false;
            }

            // check spending limit
            if (summary.SpendingLimitResponse != null && !summary.SpendingLimitResponse.IsSuccess)
            {
                cancelFunc.Invoke(summary.SpendingLimitResponse.ErrorInfo);
                return false;
            }

            if (summary.ShippingMethodValidResponse != null && !summary.ShippingMethodValidResponse.IsSuccess)
            {
                cancelFunc.Invoke(summary.ShippingMethodValidResponse.ErrorInfo);
                return false;
            }

            return true;
        }

        /// <summary>
        /// sends a request to the server to cancel the order template quick checkout cart
        /// </summary>
        /// <param name="cartNumber"></param>
        public static void CancelQuickCheckout(long cartNumber)
        {
            // The cancel call is not awaited, so the analytics event is logged whether or not the
            // server request succeeds.
            ApiHelper.CurrentAccess.CancelOrderTemplateQuickCheckout(cartNumber);
            FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Order_Template_Quick_Checkout_Cart_Deleted, new System.Collections.Generic.Dictionary<string, string> { { "CartNumber", cartNumber.ToString() } });
        }
    }
}
