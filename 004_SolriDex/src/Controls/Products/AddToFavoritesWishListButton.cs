/*
 * A button that asks the user, through an action sheet, whether to add the bound Sku to Favorites
 * or to a Wish List, then opens the matching popup and logs an analytics event keyed by the item
 * code. Sku and Quantity are bindable properties that the hosting view fills in. The click handler
 * is wired once in the constructor.
 */
using ApiModels;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using SolriDex.Helpers;
using SolriDex.Views.Products;
using SolriDex.Views.WishLists;
using SolriDex.Models;
using CustomAlertDialogs;

namespace SolriDex.Controls.Products
{
    public class AddToFavoritesWishListButton : Interface.CustomButton
    {
        /// <summary>
        /// One-way binding, so values flow from the binding source into the button and not back;
        /// defaults to null.
        /// </summary>
        public static readonly BindableProperty SkuProperty =
            BindableProperty.Create("Sku", typeof(SkuDetailModel), typeof(AddToCartButton), null, BindingMode.OneWay);

        /// <summary>
        /// Defaults to 0 and is used only by the Wish List option.
        /// </summary>
        public static readonly BindableProperty QuantityProperty =
            BindableProperty.Create("Quantity", typeof(long), typeof(AddToCartButton), (long)0, BindingMode.OneWay);

        public SkuDetailModel Sku
        {
            get { return (SkuDetailModel)GetValue(SkuProperty); }
            set { SetValue(SkuProperty, value); }
        }

        public long Quantity
        {
            get { return (long)GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        public AddToFavoritesWishListButton()
        {
            Text = "Add to...";
            Init();
        }

        void Init()
        {
            this.Clicked += Button_Clicked;
        }

        /// <summary>
        /// The method is async void because it is an event handler, so failures are handled here
        /// through the catch rather than by a caller.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                var page = NavigationHelper.GetCurrentPage();
                // The result is the tapped option's text, or the cancel text or null when
                // dismissed; those match no case below, so nothing happens.
                var action = await page.DisplayActionSheet("Add Item to...", "Cancel", null, "Favorites", "Wish List");
                // The popup work is queued to the main thread, so exceptions thrown inside this
                // lambda are raised there and not in the surrounding try.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    switch (action)
                    {
                        case "Favorites":
                            var popup = new AddToFavoritesPopupView()
                            {
                                Sku = Sku
                            };

                            // The popup is given the dialog created from it before that dialog is
                            // pushed.
                            var dialog = popup.GetAlertDialog();
                            popup.Dialog = dialog;

                            await PopupHelper.AddPopup(dialog);

                            FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Add_To_Favorites_Popup_Opened, new System.Collections.Generic.Dictionary<string, string> { { "PartNumber", Sku.ItemCode } });
                            break;

                        case "Wish List":
                            // Quantity is narrowed from long to int for the popup; for example, 5
                            // stays 5.
                            PopupHelper.InitializeAndOpenPopup(new WishListAddItemFromSkuPopupView(Sku.ItemCode, (int)Quantity));
                            FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Add_To_Wish_List_Popup_Opened, new System.Collections.Generic.Dictionary<string, string> { { "PartNumber", Sku.ItemCode } });
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                ex.Log(nameof(AddToFavoritesWishListButton), nameof(Button_Clicked));
            }
        }
    }
}
