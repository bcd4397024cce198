/*
 * Shows one wish list's items and keeps them in step with the server. The constructor wires row
 * callbacks and pull-to-refresh, then calls GetItems, which fills WishListItemSource and starts
 * HandlePrices. Tapping a row toggles that item's Selected flag. SomeSelected then switches the
 * total, menu labels, quote and cart actions between the whole list and only the selected items.
 * Note or quantity edits set ChangesMade, which fades in a save button until SaveWishList
 * succeeds. Deleting or renaming the list is reported to the owner through the WishListDeleted and
 * WishListRenamed delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SolriDex.Controls;
using ApiModels;
using ApiModels2.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Models;
using SolriDex.Models.Popup;
using SolriDex.Helpers;
using Acr.UserDialogs;
using System.Collections;
using SolriDex.Views.WishLists;
using CustomAlertDialogs;
using SolriDex.Models.WishLists;
using SolriDex.Views.Popup;

namespace SolriDex.Pages.WishLists
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WishListDetailPage : FirebaseContentPage
    {
        public delegate void WishListDeletedHander(long id);
        public delegate void WishListRenamedHander(long id, string name);

        /// <summary>
        /// Raised after the server confirms the whole list was deleted, just before the page pops
        /// itself.
        /// </summary>
        public WishListDeletedHander WishListDeleted { get; set; }
        /// <summary>
        /// Raised after a successful rename, carrying the header id and the new name.
        /// </summary>
        public WishListRenamedHander WishListRenamed { get; set; }

        /// <summary>
        /// True only when the collection exists, is non-empty and at least one container is
        /// Selected. Every "selected versus whole list" decision on the page reads this, so it is
        /// re-evaluated on each access.
        /// </summary>
        private bool SomeSelected => (WishListItemSource != null && WishListItemSource.Count() > 0) && WishListItemSource.Any(i => i.Selected);

        #region Properties
        public ObservableCollection<WishListItemContainer> WishListItemSource
        {
            get { return (ObservableCollection<WishListItemContainer>)GetValue(WishListItemSourceProperty); }
            set { SetValue(WishListItemSourceProperty, value); }
        }
        /// <summary>
        /// Several methods assign a new collection instead of changing this one. Assigning through
        /// the bindable property notifies the list view, which is bound to this page.
        /// </summary>
        public static readonly BindableProperty WishListItemSourceProperty = BindableProperty.Create("WishListItemSource", typeof(ObservableCollection<WishListItemContainer>), typeof(WishListDetailPage), null, BindingMode.OneWay);

        /// <summary>
        /// The callback fades the save button in or out over 250 ms. IsVisible is set before the
        /// fade-in and cleared after the fade-out, so the button stays visible for the whole
        /// animation.
        /// </summary>
        public static readonly BindableProperty ChangesMadeProperty = BindableProperty.Create("ChangesMade", typeof(bool), typeof(WishListDetailPage), false, BindingMode.OneWay, null, async (b, o, n) =>
        {
            var _This = b as WishListDetailPage;
            if (_This != null)
            {
                if (n is bool isMade)
                {
                    if (isMade)
                    {
                        _This.SaveChangesButton.IsVisible = true;
                        await _This.SaveChangesButton.FadeTo(1, 250);
                    }
                    else
                    {
                        await _This.SaveChangesButton.FadeTo(0, 250);
                        _This.SaveChangesButton.IsVisible = false;
                    }
                }
            }
        });

        public bool ChangesMade
        {
            get { return (bool)GetValue(ChangesMadeProperty); }
            set { SetValue(ChangesMadeProperty, value); }
        }

        /// <summary>
        /// The list being shown. Its Id keys every server call, and RenameList writes the new name
        /// back into it.
        /// </summary>
        private WishListHeader Header { get; set; }
        #endregion

        /// <summary>
        /// header must be non-null, since SetTitle and the later Header.Id accesses dereference it
        /// directly.
        /// </summary>
        public WishListDetailPage(WishListHeader header) : base("WishListDetail", header?.Name)
        {
            this.Header = header;

            SetTitle(header.Name);

            // Toolbar actions are only added when there is internet access. iOS gets the menu
            // alone; other platforms also get a "New" button that opens the add-item popup.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (Device.RuntimePlatform == "iOS") ToolbarHelper.Initialize(this, false, false, Menu_Clicked);
                else
                {
                    var newItem = new ToolbarItem() { Text = "New", Icon = (Device.RuntimePlatform != "iOS" ? "plusIconSmall.png" : ""), Priority = 2 };
                    newItem.Clicked += NewItem_Clicked;
                    ToolbarHelper.Initialize(this, false, false, Menu_Clicked, newItem);
                }
            }

            // Must run before the named controls (list view, labels, buttons) are touched below.
            InitializeComponent();

            this.WishListItemSource = new ObservableCollection<WishListItemContainer>();

            // The row template receives the page's delete, note and quantity callbacks, so row
            // edits come back into HandleDelete, NoteChangeFunc and QtyChangeFunc.
            this.WishListItemListView.ItemTemplate = DataTemplateHelper.GetWishListItemTemplate(Header.Id, HandleDelete, NoteChangeFunc, QtyChangeFunc);
            this.WishListItemListView.BindingContext = this;

            this.WishListItemListView.IsPullToRefreshEnabled = true;
            // Pulling to refresh reruns GetItems, which clears and reloads the whole collection
            // and its prices.
            this.WishListItemListView.RefreshCommand = new Command(GetItems);
            this.WishListItemListView.ItemSelected += ListView_ItemSelected;

            // A submitted list is assumed to carry SubmittedOn; reading Value on an empty nullable
            // would throw.
            if(!Header.SubmittedBy.IsNullOrEmpty())
            {
                HandleSubmittedOn(Header.SubmittedOn.Value);
            }

            // GetItems is async void, so the constructor returns before the items arrive.
            GetItems();

            this.AddToCartButton.Clicked += (sender, e) => AddToCart();
            this.SaveChangesButton.Clicked += SaveChangesButton_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void SaveChangesButton_Clicked(object sender, EventArgs e)
        {
            SaveWishList();
        }

        /// <summary>
        /// Awaits the list, hides the loader and clears the current rows before refilling them. A
        /// null list or one with no items shows the "none found" label instead. HandlePrices is
        /// started but not awaited, so the total is first computed without prices and recomputed
        /// once they return.
        /// </summary>
        private async void GetItems()
        {
            var wList = await MyAccountHelper.GetWishList(Header);
            Loader.IsVisible = false;
            this.WishListItemSource.Clear();

            if (wList != null && wList.Items.Count() > 0)
            {
                foreach (var item in wList.Items)
                {
                    this.WishListItemSource.Add(new WishListItemContainer(item));
                }
                HandlePrices();
                NoneFound.IsVisible = false;
            }
            else
            {
                NoneFound.IsVisible = true;
            }
            this.WishListItemListView.IsRefreshing = false;
            UpdatePriceLabel();
        }

        /// <summary>
        /// Removes the container from the page by building a new collection without it, then
        /// refreshes the empty label, button text and total. An empty result shows "none found".
        /// </summary>
        private void HandleDelete(WishListItemContainer item)
        {
            this.WishListItemSource = new ObservableCollection<WishListItemContainer>(this.WishListItemSource.Where(i => i != item));

            if (this.WishListItemSource.Count() == 0)
            {
                NoneFound.IsVisible = true;
            }

            UpdateAddToCartText();
            UpdatePriceLabel();
        }

        private void HandleSubmittedOn(DateTime date)
        {
            SubmittedLabel.IsVisible = true;
            SubmittedLabel.Text = $"This wish list was submitted for a quote on: {date.ToShortDateString()}";
        }

        private void NewItem_Clicked(object sender, EventArgs e)
        {
            AddItem();
        }

        private void SetTitle(string wishListName)
        {
            this.Title = $"Wish List: {wishListName}";
        }

        /// <summary>
        /// Clearing SelectedItem stops the row from staying highlighted and lets the same row be
        /// tapped again. Selection is tracked by the container's own Selected flag, which each tap
        /// flips.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView list)
            {
                list.SelectedItem = null;

                if (e.SelectedItem is WishListItemContainer item)
                {
                    item.Selected = !item.Selected;

                    UpdateAddToCartText();
                    UpdatePriceLabel();
                }
            }
        }

        /// <summary>
        /// Sums GetPrice() times Qty over non-custom items that have a Price, limited to selected
        /// items when any are selected. For example, A at 2.50 with qty 4 and B at 10 with qty 1,
        /// plus a custom C, give 20.00 with nothing selected. Selecting only B changes the label to
        /// "Total Selected:" and the amount to 10.00. The amount is formatted with the current
        /// culture's currency format.
        /// </summary>
        private void UpdatePriceLabel()
        {
            var _someSelected = SomeSelected;

            TotalLabel.Text = _someSelected ? "Total Selected:" : "Total:";

            var price = WishListItemSource.Where(i => i.Price != null && !i.Item.IsCustom && (!_someSelected || i.Selected)).Select(i => i.GetPrice() * i.Item.Qty).Sum();

            TotalAmountLabel.Text = price.ToString("C");
        }

        private void UpdateAddToCartText()
        {
            AddToCartButton.Text = SomeSelected ? "Add Selected To Cart" : "Add To Cart";
        }

        /// <summary>
        /// Updates the first container whose item id matches and marks the list as changed, which
        /// shows the save button. An unknown id does nothing. The total is not touched here because
        /// notes do not affect price.
        /// </summary>
        private void NoteChangeFunc(long id, string note)
        {
            foreach (var container in WishListItemSource)
            {
                if (container.Item.Id == id)
                {
                    container.BindableNote = note;

                    ChangesMade = true;

                    return;
                }
            }
        }

        /// <summary>
        /// Same lookup as NoteChangeFunc, but a quantity change also recomputes the total because
        /// it multiplies into each line's price.
        /// </summary>
        private void QtyChangeFunc(long id, int qty)
        {
            foreach (var container in WishListItemSource)
            {
                if (container.Item.Id == id)
                {
                    container.BindableQty = qty;

                    ChangesMade = true;

                    UpdatePriceLabel();

                    return;
                }
            }
        }

        #region Header Menu
        /// <summary>
        /// Requests prices for the part numbers of non-custom items only. Each container is marked
        /// IsPriceAvailable whether or not prices came back. Items with no matching price keep a
        /// null Price, so the total skips them and AddToCart treats them as unpriced. The
        /// collection is then reassigned so the rows pick up the new values.
        /// </summary>
        private async void HandlePrices()
        {
            var cPrices = await MyAccountHelper.GetPriceForWishListItems(WishListItemSource.Where(i => !i.Item.IsCustom).Select(i => i.Item.PartNo));

            if (cPrices != null && cPrices.Count() > 0)
            {
                foreach (WishListItemContainer container in WishListItemSource)
                {
                    container.IsPriceAvailable = true;
                    if (!container.Item.IsCustom)
                    {
                        // Matches the returned price to the item by comparing part numbers with
                        // InvariantEquals; the first match wins.
                        var price = cPrices.FirstOrDefault(p => container.Item.PartNo.InvariantEquals(p.PartNumber));
                        if (price != null)
                        {
                            container.Price = price;
                        }
                    }
                }
            }
            else
            {
                foreach (WishListItemContainer container in WishListItemSource)
                {
                    container.IsPriceAvailable = true;
                }
            }

            UpdateItemSource();

            UpdatePriceLabel();
        }

        /// <summary>
        /// Wraps the same containers in a new collection instance. Assigning it through the
        /// bindable property rebinds the list view.
        /// </summary>
        private void UpdateItemSource()
        {
            this.WishListItemSource = new ObservableCollection<WishListItemContainer>(WishListItemSource);
        }

        /// <summary>
        /// Labels depend on the selection, and the switch maps both variants of each label to the
        /// same action. Cancel or dismissal yields a string that matches no case, so nothing runs.
        /// Any exception is logged rather than rethrown.
        /// </summary>
        private async void Menu_Clicked(object sender, EventArgs e)
        {
            try
            {
                var reqQuoteStr = SomeSelected ? "Request Quote From Selected" : "Request Quote";
                var addToCartStr = SomeSelected ? "Add Selected To Cart" : "Add To Cart";
                var deleteStr = SomeSelected ? "Delete Selected" : "Delete List";

                var action = await DisplayActionSheet("Wish List Options", "Cancel", deleteStr, "Rename Wish List", "Save Wish List", "Add Item", "Add Non Stock Item", reqQuoteStr, addToCartStr);

                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (action)
                    {
                        case "Save Wish List":
                            SaveWishList();
                            break;
                        case "Rename Wish List":
                            RenameList();
                            break;
                        case "Add Item":
                            AddItem();
                            break;
                        case "Add Non Stock Item":
                            AddNonStockItem();
                            break;
                        case "Delete List":
                            DeleteList();
                            break;
                        case "Delete Selected":
                            DeleteSelected();
                            break;
                        case "Request Quote":
                        case "Request Quote From Selected":
                            RequestQuote();
                            break;
                        case "Add To Cart":
                        case "Add Selected To Cart":
                            AddToCart();
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                ex.Log(nameof(WishListDetailPage), nameof(Menu_Clicked), "");
            }
        }

        private async void RenameList()
        {
            // The helper returns whether the rename succeeded along with the chosen name. On
            // failure the title, header and subscribers are left unchanged.
            var (success, name) = await WishListHelper.RenameWishList(Header);

            if (success)
            {
                SetTitle(name);

                Header.Name = name;

                WishListRenamed?.Invoke(Header.Id, name);
            }
        }

        /// <summary>
        /// Sends the header and every current item, with their edited notes and quantities.
        /// ChangesMade is cleared only on success, which fades the save button out. On failure the
        /// button stays visible so the user can retry.
        /// </summary>
        private async void SaveWishList()
        {
            PopupHelper.ShowLoader("Saving...");

            var saveResponse = await ApiHelper.CurrentAccess.SaveWishList(new WishListModel
            {
                Header = Header,
                Items = WishListItemSource.Select(i => i.Item)
            });

            await PopupHelper.HideLoader();

            if (saveResponse != null && saveResponse.IsSuccess)
            {
                ChangesMade = false;
                MessageHelper.ShortToast("Wish List Saved");
            }
            else
            {
                await PopupHelper.Alert($"We were unable to save the wish list.\n\nPlease try again, or contact us for assistance.");
            }
        }

        /// <summary>
        /// Each pick from the popup adds one stock item. The popup closes only when the event asks
        /// it to, so several items can be added in one session. Id -1 is replaced by the server's
        /// id after the add. The quantity starts at the SKU's purchase multiple when that flag is
        /// set, otherwise 1.
        /// </summary>
        private async void AddItem()
        {
            var view = new WishListAddItemPopupView();
            var popup = PopupHelper.InitializePopup(view);

            view.ItemSelected += delegate (object sender, ItemSelectedEventArgs args)
            {
                if (args.ClosePopup)
                {
                    view.Close();
                }

                _AddItemToWishList(new WishListItem
                {
                    Id = -1,
                    PartNo = args.Sku.PartNo,
                    IsCustom = false,
                    Qty = args.Sku.UsePurchaseMultiplesValue ? args.Sku.PurchaseMultiplesQty : 1
                }, true);
            };

            await PopupHelper.AddPopup(popup);
        }

        /// <summary>
        /// Non-stock items are stored as custom, with the entered description saved as the note.
        /// The popup closes only through the success callback, so a failed add leaves it open with
        /// the user's input.
        /// </summary>
        private async void AddNonStockItem()
        {
            var view = new WishListAddNonStockItemPopupView();
            var popup = PopupHelper.InitializePopup(view);

            view.AddItem += delegate (object sender, WishListNonStockItemSelectEventArgs args)
            {
                _AddItemToWishList(new WishListItem
                {
                    Id = -1,
                    PartNo = args.PartNumber,
                    IsCustom = true,
                    Qty = args.Qty,
                    Note = args.Description
                }, false, () =>
                {
                    view.Close();
                });
            };

            await PopupHelper.AddPopup(popup);
        }

        /// <summary>
        /// Sends a one-item list and reads only the first result. An alert appears only when the
        /// response is null or empty. On success the server id replaces the placeholder. Stock
        /// items (doPricing true) get a price lookup, while non-stock items are built as custom and
        /// never priced.
        /// </summary>
        private async void _AddItemToWishList(WishListItem item, bool doPricing, Action onSuccess = null)
        {
            PopupHelper.ShowLoader("Adding...");

            var addResponse = await ApiHelper.CurrentAccess.AddItemsToWishList(Header.Id, new List<WishListItem> { item });

            await PopupHelper.HideLoader();

            if (addResponse != null && addResponse.Count() > 0)
            {
                var addRes = addResponse.First();

                if (addRes.IsSuccess)
                {
                    NoneFound.IsVisible = false;

                    item.Id = Convert.ToInt64(addRes.IDVal);

                    var container = new WishListItemContainer(item, isCustom: !doPricing);

                    this.WishListItemSource.Add(container);

                    if (doPricing)
                    {
                        PriceNewItem(container);
                    }

                    onSuccess?.Invoke();

                    LogFirebaseEvent(FirebaseHelper.EventTypes.Wish_List_Item_Added, new Dictionary<string, string> { { "HeaderId", Header.Id.ToString() }, { "Item", item.Stringify() } });
                }
            }
            else
            {
                await PopupHelper.Alert($"We were unable to add the requested item to your list.\n\nPlease try again, or contact us for assistance.");
            }
        }

        /// <summary>
        /// IsPriceAvailable is set even when the lookup returns null. In that case the item stays
        /// out of the total and counts as unpriced in AddToCart.
        /// </summary>
        private async void PriceNewItem(WishListItemContainer container)
        {
            var price = await ApiHelper.CurrentAccess.GetPriceForItem(container.Item.PartNo);

            container.IsPriceAvailable = true;

            container.Price = price;

            UpdateItemSource();
            UpdatePriceLabel();
        }

        /// <summary>
        /// Removes the selected ids on the server first; the page changes only if that reports
        /// success. The removed items are captured for the analytics event before the collection is
        /// rebuilt from the unselected containers.
        /// </summary>
        private async void DeleteSelected()
        {
            if (await WishListHelper.RemoveItemsFromWishList(Header.Id, WishListItemSource.Where(i => i.Selected).Select(i => i.Item.Id)))
            {
                var removedItems = WishListItemSource.Where(i => i.Selected).Select(i => i.Item).ToList();

                this.WishListItemSource = new ObservableCollection<WishListItemContainer>(WishListItemSource.Where(i => !i.Selected));

                LogFirebaseEvent(FirebaseHelper.EventTypes.Wish_List_Item_Removed, new WishListModel { Header = Header, Items = removedItems });

                if (WishListItemSource.Count() == 0)
                {
                    NoneFound.IsVisible = true;
                }

                UpdateAddToCartText();
                UpdatePriceLabel();
            }
        }

        /// <summary>
        /// After the server deletes the list, the owner is notified before the page is popped, so
        /// it can update its own list while this page is still on the stack.
        /// </summary>
        private async void DeleteList()
        {
            if (await WishListHelper.DeleteWishList(Header))
            {
                WishListDeleted?.Invoke(Header.Id);

                await NavigationHelper.PopAsync();
            }
        }

        /// <summary>
        /// items is a deferred query, so the selection is read again each time it is enumerated:
        /// once by Count and again when the quote is submitted. On success the submitted label
        /// shows today's date and the popup closes. On failure the popup stays open and an alert
        /// explains why.
        /// </summary>
        private async void RequestQuote()
        {
            var items = WishListItemSource.Where(c => !SomeSelected || c.Selected).Select(c => c.Item);

            if (items.Count() > 0)
            {
                var view = new TextInputPopupView("Quote Note", "Request a Quote", string.Empty, "Proceed", "Cancel", false);

                var popup = PopupHelper.InitializePopup(view);

                view.Completed += async (object sender, TextReturnEventArgs args) =>
                {
                    if (args.Completed)
                    {
                        PopupHelper.ShowLoader("Submitting...");

                        var quoteResponse = await ApiHelper.CurrentAccess.SubmitWishListForQuote(new WishListQuoteModel
                        {
                            Header = Header,
                            Items = items,
                            QuoteNote = args.Text
                        });

                        await PopupHelper.HideLoader();

                        if (quoteResponse != null)
                        {
                            if (quoteResponse.IsSuccess)
                            {
                                LogFirebaseEvent(FirebaseHelper.EventTypes.Wish_List_Request_Quote);

                                HandleSubmittedOn(DateTime.Now);

                                view.Close();
                            }
                            else
                            {
                                await PopupHelper.Alert($"Error submitting quote:\n\n{quoteResponse.ErrorInfo}");
                            }
                        }
                        else
                        {
                            await PopupHelper.Alert($"We were unable to submit your wish list for quote.\n\nPlease try again, or contact us for assistance.");
                        }
                    }
                };

                await PopupHelper.AddPopup(popup);
            }
            else
            {
                await PopupHelper.Alert($"No items to quote.");
            }
        }

        /// <summary>
        /// Splits the targeted items (selected ones, or all when none are selected) into addable
        /// and unpriced. Custom items, a null Price or a QtyOnePrice of 0 all count as unpriced.
        /// For example, three targeted items with one custom give 2 addable and 1 unpriced, which
        /// opens the confirmation popup.
        /// </summary>
        private async void AddToCart()
        {
            var addableItems = new List<WishListItemContainer>();
            var notPriced = new List<WishListItemContainer>();

            var someSelected = SomeSelected;

            foreach (var i in WishListItemSource)
            {
                if (!someSelected || i.Selected)
                {
                    if (i.Item.IsCustom || i.Price == null || i.Price.QtyOnePrice == 0)
                    {
                        notPriced.Add(i);
                    }
                    else
                    {
                        addableItems.Add(i);
                    }
                }
            }

            if (notPriced.Count() == 0 && addableItems.Count() == 0)
            {
                await PopupHelper.Alert($"No items to add");
            }
            else if ((notPriced.Count() > 0 && addableItems.Count() == 0) || (addableItems.Count() == 0))
            {
                await PopupHelper.Alert($"You cannot add unpriced items to the cart");
            }
            else if (notPriced.Count() > 0 && addableItems.Count() > 0)
            {
                // The popup lists both groups, and confirming adds only the addable ones.
                var view = new WishListAddToCartConfirmPopupView(addableItems, notPriced);

                var popup = PopupHelper.InitializePopup(view);

                view.AddToCart += delegate (object sender, EventArgs args)
                {
                    view.Close();

                    AddToCart(addableItems);
                };

                await PopupHelper.AddPopup(popup);
            }
            else
            {
                AddToCart(addableItems);
            }
        }

        /// <summary>
        /// addItems is a lazy projection. The cart call and the analytics event each enumerate it,
        /// so each builds its own CartItem objects. Without internet access the items are queued
        /// with a display price instead of being sent.
        /// </summary>
        private async void AddToCart(IEnumerable<WishListItemContainer> addableItems)
        {
            var addItems = addableItems.Select(i => new CartItem
            {
                AddedFrom = AddedFromLocations.WishList.ToString(),
                ItemCode = i.Item.PartNo,
                Quantity = i.Item.Qty
            });

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                PopupHelper.ShowLoader("Adding to cart...");

                var addResult = await ApiHelper.CurrentAccess.AddToCart(addItems);

                await PopupHelper.HideLoader();

                if (addResult != null)
                {
                    string msg = string.Empty;

                    // An empty result list also takes this branch, because All is true for an
                    // empty sequence.
                    if (addResult.All(a => a.IsAddSuccessful))
                    {
                        msg = $"Items have been added to your cart";
                    }
                    else if (addResult.All(a => !a.IsAddSuccessful))
                    {
                        msg = $"No items have been added to your cart";
                    }
                    else
                    {
                        msg = $"Some items were not added to your cart";
                    }

                    MessageHelper.ShortToast(msg);

                    LogFirebaseEvent(FirebaseHelper.EventTypes.Add_To_Cart, addItems);
                }
                else
                {
                    await PopupHelper.Alert($"Failed to add items to your cart.\n\nPlease try again, or contact us for assistance.");
                }
            }
            else
            {
                // The lambda builds the queued items only when the queue helper calls it. It reads
                // each container's current description, part number, price and quantity at that
                // moment.
                await OfflineQueueHelper.Enqueue(
                    QueueTypes.AddToCart,
                    AddedFromLocations.WishListDetail,
                    $"WL {Header.Name}",
                    () => addableItems.Select(i => new QueueableItem
                    {
                        Description = i.Item.Description,
                        PartNo = i.Item.PartNo,
                        PriceDisplay = i.GetPrice().ToString(),
                        Quantity = i.Item.Qty
                    }),
                    "Successfully queued Add To Cart",
                    "There was an error adding the items to the queue."
                );
            }
        }
        #endregion
    }
}
