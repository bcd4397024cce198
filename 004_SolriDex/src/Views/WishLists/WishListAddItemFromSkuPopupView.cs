/*
 * Shows a popup that adds one part number and quantity to a wish list the user picks, or to a new
 * list made through "New". The constructor stores the part and quantity, builds a header, a loader
 * and a hidden list, then starts Init without awaiting it. Init loads the wish lists twice, once
 * with false and once with true, and pairs each header with its match from the second load.
 * Tapping a row sends the item to the API. On success this popup closes and a confirmation popup
 * opens; otherwise an alert is shown.
 */
using Acr.UserDialogs;
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models.WishLists;
using SolriDex.Views.Popup;
using Xamarin.Forms;

namespace SolriDex.Views.WishLists
{
    public class WishListAddItemFromSkuPopupView : PopupViewBase
    {
        ListView WishListView { get; set; }
        LoadingLayout Loader { get; set; }
        string PartNumber { get; set; }
        int Qty { get; set; }

        public WishListAddItemFromSkuPopupView(string partNumber, int qty)
        {
            PartNumber = partNumber;
            Qty = qty;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = StyleHelper.GetDefaultColor("White");

            // The loader is visible from the start and is hidden once the first load returns,
            // whether or not any lists came back.
            Loader = new LoadingLayout() { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(20) };

            // Opacity 0 keeps the list invisible until ShowList fades it in. If no lists are
            // found, the list stays hidden.
            WishListView = new ListView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = DataTemplateHelper.GetWishListHeaderTemplate(),
                Opacity = 0
            };
            WishListView.ItemSelected += ItemListView_ItemSelected;

            Content = new StackLayout()
            {
                Children =
                {
                    PopupHelper.GetPopupHeader("Add To Wish List", new Command(OnNew), new Command(OnCanceled), "New", "Cancel"),
                    Loader,
                    WishListView
                }
            };

            Init();
        }

        async void Init()
        {
            IEnumerable<WishListHeader> wishLists = await MyAccountHelper.GetWishLists(false);
            Loader.IsVisible = false;
            if (wishLists != null && wishLists.Count() > 0)
            {
                // A null second load becomes an empty list so the lookup below cannot throw. Every
                // header then counts as unmatched.
                IEnumerable<WishListHeader> syncedList = await MyAccountHelper.GetWishLists(true) ?? new List<WishListHeader>();
                // Select runs lazily, so each lookup happens when the ListView enumerates the
                // source. For example, a header dated later than its match gives the third
                // argument true, an equal date gives false, and no match gives false for the
                // second argument and true for the third.
                WishListView.ItemsSource = wishLists.Select(h =>
                {
                    WishListHeader synced = syncedList.FirstOrDefault(sh => sh.Id == h.Id);
                    return new WishListHeaderContainer(h, synced != null, synced == null || synced.LastUpdateDate < h.LastUpdateDate);
                });
                ShowList();
            }
            else
            {
                MessageHelper.ShortToast("No Wish Lists found", ToastPosition.Bottom);
            }
        }

        async void ItemListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView lv &&
                e.SelectedItem is WishListHeaderContainer container)
            {
                // Clearing the selection lets the same row be tapped again. The event that
                // clearing raises carries null, which the type test above filters out.
                lv.SelectedItem = null;

                PopupHelper.ShowLoader("Adding item...");
                IEnumerable<ResponseInfo> addResponse = 
                    await Helpers.ApiHelper.CurrentAccess.AddItemsToWishList(container.Header.Id, new List<WishListItem> { new WishListItem() { PartNo = PartNumber, Qty = Qty } });
                await PopupHelper.HideLoader();
                // All returns true on an empty sequence, so a non-null empty response counts as
                // success.
                if (addResponse != null && addResponse.All(a => a.IsSuccess))
                {
                    // This popup closes before the confirmation opens, so the two are never shown
                    // together.
                    Close();
                    PopupHelper.InitializeAndOpenPopup<WishListItemAddedPopupView>(new WishListItemAddedPopupView(container.Header), true);
                }
                else
                    await PopupHelper.Alert("Failed to add item to wish list.\n\nPlease try again, or contact us for assistance.");
            }
        }

        void OnNew()
        {
            // The part number and quantity are handed to the creation flow. Of the callback's id
            // and name, only the name is used.
            WishListHelper.CreateWishList(
                (long id, string name) =>
                {
                    Close();
                    PopupHelper.InitializeAndOpenPopup<WishListCreatedPopupView>(new WishListCreatedPopupView(name), true);
                }, PartNumber, Qty);
        }

        async void ShowList()
        {
            await WishListView.FadeTo(1, 250);
        }
    }
}
