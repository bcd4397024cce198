/*
 * Shows a scrollable list of SKU rows that grows batch by batch and fills in each row's pricing
 * after the rows are added. On iOS the rows are kept in grouped collections, one group per batch
 * with a "Page N" title. On other platforms they are appended to one flat collection, and every
 * method branches on the platform to pick the matching store. AddItemsToList wraps each SimpleSku
 * in a SkuContainer and, if HandlePricing is set, passes the batch to a GetAndApplyPricing
 * overload that assigns prices to rows by position. The last row appearing raises ListHitBottom;
 * selecting a row opens its detail page when online, or queues an add-to-cart when offline.
 */
using ApiModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Models.Products;
using SolriDex.Pages.Products;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class ItemListView : ContentView
    {
        /// <summary>
        /// Raised with null EventArgs when the last row becomes visible; it is the hook for loading
        /// the next batch.
        /// </summary>
        public EventHandler ListHitBottom;
        /// <summary>
        /// Maps a batch of part numbers to prices. Results are applied by position, so the returned
        /// sequence must follow the order of the part numbers passed in.
        /// </summary>
        Func<IEnumerable<string>, Task<IEnumerable<PriceDisplay>>> PricingFunc;

        /// <summary>
        /// When false, batches are added without any price request, and this class never sets their
        /// Pricing.
        /// </summary>
        public bool HandlePricing { get; set; }
        ListView ItemList { get; set; }
        /// <summary>
        /// Flat row store, used only when not on iOS; it stays null on iOS.
        /// </summary>
        ObservableCollection<SkuContainer> ItemSource { get; set; }
        /// <summary>
        /// One batch of rows as shown on iOS; PageTitle is what the group header template binds to.
        /// </summary>
        class ItemListSearchGroup : ObservableCollection<SkuContainer>
        {
            public string PageTitle { get; set; }
        }
        /// <summary>
        /// Grouped row store, used only on iOS; it stays null elsewhere, which is why every access
        /// is preceded by a platform check.
        /// </summary>
        ObservableCollection<ItemListSearchGroup> IOSItemSource { get; set; }
        AddedFromLocations AddedFrom { get; set; }
        /// <summary>
        /// Read once in Init and passed into every SkuContainer, so a later login change does not
        /// reach this instance.
        /// </summary>
        bool IsLoggedIn { get; set; }

        public ItemListView(AddedFromLocations addedFrom, bool handlePricing = true, Func<Task<IEnumerable<SimpleSku>>> refreshFunc = null, Func<IEnumerable<string>, Task<IEnumerable<PriceDisplay>>> pricingFunc = null)
        {
            Init(addedFrom, handlePricing, refreshFunc, pricingFunc);
        }
        /// <summary>
        /// Builds the empty list first, then adds the given items as the first batch ("Page 1" on
        /// iOS).
        /// </summary>
        public ItemListView(IEnumerable<SimpleSku> items, AddedFromLocations addedFrom, bool handlePricing = true, Func<Task<IEnumerable<SimpleSku>>> refreshFunc = null, Func<IEnumerable<string>, Task<IEnumerable<PriceDisplay>>> pricingFunc = null) : this(addedFrom, handlePricing, refreshFunc, pricingFunc)
        {
            AddItemsToList(items);
        }
        /// <summary>
        /// Must run before any AddItemsToList call, because it creates the row store that call
        /// writes to.
        /// </summary>
        void Init(AddedFromLocations addedFrom, bool handlePricing, Func<Task<IEnumerable<SimpleSku>>> refreshFunc, Func<IEnumerable<string>, Task<IEnumerable<PriceDisplay>>> pricingFunc = null)
        {
            IsLoggedIn = StorageHelper.GetIsLoggedIn();

            AddedFrom = addedFrom;
            HandlePricing = handlePricing;
            PricingFunc = pricingFunc ?? ((IEnumerable<string> partNos) => { return ApiHelper.CurrentAccess.GetPriceForItems(partNos); });

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            var itemDescStyle = StyleHelper.GetStyle("SkuDescLabel");
            var itemCodeStyle = StyleHelper.GetStyle("SkuItemCode");
            var showStockIndicator = StorageHelper.GetIsLoggedIn();

            // The template is chosen once here, so the stock indicator and the online flag reflect
            // the state at construction time only.
            ItemList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = DataTemplateHelper.GetSkuViewTemplate(showStockIndicator, itemDescStyle, itemCodeStyle, Connectivity.NetworkAccess == NetworkAccess.Internet),
                RowHeight = 95,
            };
            // Pull-to-refresh is offered only when a refresh function is supplied.
            if (refreshFunc != null)
            {
                ItemList.IsPullToRefreshEnabled = true;
                // Empties the current store before awaiting the refresh, so the list stays blank
                // while it loads. A null result leaves it blank; the refresh spinner is stopped
                // afterwards.
                ItemList.RefreshCommand = new Command(async () => {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        IOSItemSource.Clear();
                    }
                    else
                    {
                        ItemSource.Clear();
                    }
                    var skus = await refreshFunc();
                    if (skus != null)
                    {
                        AddItemsToList(skus);
                    }
                    ItemList.IsRefreshing = false;
                });
            }

            //Infinite loading
            ItemList.ItemAppearing += ItemList_ItemAppearing;

            ItemList.ItemSelected += ItemList_ItemSelected;

            // iOS gets a grouped list so each batch shows a 30-high "Page N" header above its
            // 95-high rows.
            if (Device.RuntimePlatform == Device.iOS)
            {
                IOSItemSource = new ObservableCollection<ItemListSearchGroup>();
                ItemList.ItemsSource = IOSItemSource;
                ItemList.HasUnevenRows = true;
                ItemList.IsGroupingEnabled = true;
                ItemList.GroupDisplayBinding = new Binding("PageTitle");
                ItemList.GroupHeaderTemplate = new DataTemplate(() =>
                {
                    var pageLabel = new Label
                    {
                        Margin = new Thickness(10, 5, 0, 0),
                        VerticalOptions = LayoutOptions.Center
                    };
                    pageLabel.SetBinding(Label.TextProperty, "PageTitle");

                    return new ViewCell
                    {
                        Height = 30,
                        View = new StackLayout
                        {
                            BackgroundColor = Color.FromHex("f7f7f7"),
                            HeightRequest = 30,
                            Children =
                            {
                                pageLabel
                            }
                        }
                    };
                });
            }
            else
            {
                ItemSource = new ObservableCollection<SkuContainer>();
                ItemList.ItemsSource = ItemSource;
            }

            //Page content
            Content = ItemList;
        }

        /// <summary>
        /// Compares the appearing item with the very last row, which on iOS is the last row of the
        /// last group. With two groups of 20, only the 40th row triggers. The count check keeps
        /// Last() from running on an empty store.
        /// </summary>
        private void ItemList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (e.Item is SkuContainer item && item is SkuContainer)
                {
                    if ((IOSItemSource?.Count() ?? 0) > 0)
                    {
                        if (item == IOSItemSource?.Last()?.Last())
                        {
                            ListHitBottom?.Invoke(this, null);
                            return;
                        }
                    }
                }
            }
            else
            {
                if (e.Item is SkuContainer item && item is SkuContainer)
                {
                    if ((ItemSource?.Count() ?? 0) > 0)
                    {
                        if (item == ItemSource?.Last())
                        {
                            ListHitBottom?.Invoke(this, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the selection first lets the same row be tapped again. The clear raises
        /// ItemSelected with null, which the type check then ignores.
        /// </summary>
        async void ItemList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ItemList.SelectedItem = null;
            if (e.SelectedItem is SkuContainer container)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await NavigationHelper.PushAsync(new SkuDetailPage(container.Sku, true, AddedFrom));
                }
                else
                {
                    // Proposed quantity: the purchase multiple if the SKU uses one, otherwise 1.
                    var qty = container.Sku.UsePurchaseMultiplesValue ? container.Sku.PurchaseMultiplesQty : 1;
                    string qtyString = await PopupHelper.GetTextInput(
                       "Qty",
                       "Enter Quantity",
                       qty.ToString(),
                        "Continue",
                        "Cancel",
                        true,
                        Keyboard.Numeric, null);

                    // Empty input ends quietly; non-numeric text shows an alert instead of
                    // queuing.
                    if (!qtyString.IsNullOrEmpty())
                    {
                        // A parsed quantity is queued as one AddToCart item labelled "FAV part:
                        // qty". The description falls back to CartDesc when AppDesc is empty, and
                        // the price text is null if no single price has loaded.
                        if (int.TryParse(qtyString, out int qtyInt))
                        {
                            //queue it
                            await OfflineQueueHelper.Enqueue(QueueTypes.AddToCart, AddedFromLocations.Favourite, $"FAV {container.Sku.PartNo}: {qtyInt}", () => { return new List<QueueableItem>() {
                                new QueueableItem()
                                {
                                    PartNo = container.Sku.PartNo,
                                    Description = container.Sku.AppDesc.IfNullOrEmpty(container.Sku.CartDesc),
                                    PriceDisplay = container.Pricing?.SinglePriceDisplay?.PriceText,
                                    Quantity = qtyInt,
                                }}; }, "Successfully queued Add To Cart", $"There was an error adding this favorite item add to cart to the queue.");
                        }
                        else
                        {
                            await PopupHelper.Alert("Quantity entered was not valid, please try agian.");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// On iOS, a new group is created, then filled, attached and priced on the main thread.
        /// Elsewhere, the count before appending becomes the start index for pricing. For example,
        /// with 20 rows and 10 added, prices go to rows 20–29.
        /// </summary>
        public void AddItemsToList(IEnumerable<SimpleSku> items)
        {
            // Stays -1 on iOS, where it is not used.
            int itemSourceCount = -1;
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The page number is one past the current group count, so the third batch is
                // titled "Page 3".
                var newPage = new ItemListSearchGroup() { PageTitle = "Page " + (IOSItemSource.Count() + 1).ToString() };
                // items is enumerated inside this callback, so it is read later, on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                  {
                      foreach (var model in items)
                      {
                          newPage.Add(new SkuContainer(model, IsLoggedIn));
                      }
                      IOSItemSource.Add(newPage);

                      if (HandlePricing)
                      {
                          // Last() is the group appended just above in the same callback.
                          GetAndApplyPricing(IOSItemSource.Last());
                      }
                  });
            }
            else
            {
                itemSourceCount = ItemSource.Count();
                foreach (var model in items)
                {
                    ItemSource.Add(new SkuContainer(model, IsLoggedIn));
                }

                if (HandlePricing)
                {
                    GetAndApplyPricing(items, itemSourceCount);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget. The batch's rows are captured before the request, so a refresh that
        /// clears rows mid-request does not receive these prices. The bounds check only prevents going past the end.
        /// </summary>
        async void GetAndApplyPricing(IEnumerable<SimpleSku> items, int startIndex)
        {
            // Snapshots the rows from startIndex onward, in the order they were appended.
            var rows = ItemSource.Skip(startIndex).ToList();
            // Part numbers are requested in batch order, so price idx belongs to rows[idx].
            var prices = await PricingFunc(items.Select((i) => i.PartNo));

            if (prices != null && prices.Count() > 0)
            {
                var priceList = prices.ToList();
                for (var idx = 0; idx < priceList.Count(); idx++)
                {
                    // Prices beyond the snapshot's length are dropped.
                    if (rows.Count() > idx)
                    {
                        rows[idx].Pricing = priceList[idx];
                    }
                }
            }
        }
        /// <summary>
        /// Prices one iOS group, assigning each returned price to the group row at the same index.
        /// </summary>
        async void GetAndApplyPricing(ItemListSearchGroup group)
        {
            var prices = await PricingFunc(group.Select((i) => i.Sku.PartNo));

            if (prices != null && prices.Count() > 0)
            {
                var priceList = prices.ToList();
                for (var idx = 0; idx < priceList.Count(); idx++)
                {
                    group[idx].Pricing = priceList[idx];
                }
            }

        }
    }
}
