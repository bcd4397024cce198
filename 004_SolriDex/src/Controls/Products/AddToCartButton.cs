/*
 * A button that adds one item to the cart. It works the same way whether the user taps it or code
 * calls Click(). It builds a single cart entry from its bound SKU, quantity, origin, unit of
 * measure and location, then sends it through ApiHelper.CurrentAccess.AddToCart. While the request
 * is pending, the button shows a progress caption and is disabled. A returned response is passed
 * to PopupHelper with the entry that was sent, and a null response shows an error alert.
 * Afterwards the caption and enabled state are put back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiModels;
using Rg.Plugins.Popup.Contracts;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class AddToCartButton : CustomButton
    {
        #region BINDABLE PROPERTIES
        public static readonly BindableProperty SkuProperty = BindableProperty.Create(nameof(Sku), typeof(SkuDetailModel), typeof(AddToCartButton));

        public SkuDetailModel Sku
        {
            get => (SkuDetailModel)GetValue(SkuProperty);
            set => SetValue(SkuProperty, value);
        }

        public static readonly BindableProperty QuantityProperty = BindableProperty.Create(nameof(Quantity), typeof(long), typeof(AddToCartButton), defaultValue: 0L);

        public long Quantity
        {
            get => (long)GetValue(QuantityProperty);
            set => SetValue(QuantityProperty, value);
        }

        public static readonly BindableProperty AddedFromProperty = BindableProperty.Create(nameof(AddedFrom), typeof(AddedFromLocations), typeof(AddToCartButton), default(AddedFromLocations));

        public AddedFromLocations AddedFrom
        {
            get => (AddedFromLocations)GetValue(AddedFromProperty);
            set => SetValue(AddedFromProperty, value);
        }

        /// <summary>
        /// When Location is left unbound, the string "-99" is sent with the cart item unchanged.
        /// </summary>
        public static readonly BindableProperty LocationProperty = BindableProperty.Create(nameof(Location), typeof(string), typeof(AddToCartButton), defaultValue: "-99");

        public string Location
        {
            get => (string)GetValue(LocationProperty);
            set => SetValue(LocationProperty, value);
        }

        public static readonly BindableProperty UoMProperty = BindableProperty.Create(nameof(UoM), typeof(string), typeof(AddToCartButton), defaultValue: "");

        public string UoM
        {
            get => (string)GetValue(UoMProperty);
            set => SetValue(UoMProperty, value);
        }
        #endregion

        public AddToCartButton()
        {
            Init();
        }

        private void Init()
        {
            Clicked += AddToCartButton_Clicked;
        }

        /// <summary>
        /// Runs the same add-to-cart flow as a tap, passing null event args, which the handler
        /// never reads.
        /// </summary>
        public void Click()
        {
            AddToCartButton_Clicked(this, null);
        }

        private async void AddToCartButton_Clicked(object sender, EventArgs e)
        {
            // The caption is captured before it is overwritten so it can be restored after either
            // response branch.
            string originalText = Text;

            Text = "Adding to Cart...";
            // Disabling the button keeps further taps from starting another request while the
            // await is pending.
            IsEnabled = false;

            // Sku must be set before the click because its ItemCode is read here, and the
            // AddedFrom enum is sent as its name.
            CartItem cartAdd = new CartItem
            {
                ItemCode = Sku.ItemCode,
                Quantity = Quantity,
                AddedFrom = AddedFrom.ToString(),
                UoM = UoM,
                Location = Location
            };

            IEnumerable<AddToCartResponse> response = await ApiHelper.CurrentAccess.AddToCart(new List<CartItem> { cartAdd }, true);

            // Only the first response is handled, matching the single item in the list that was
            // sent.
            if (response != null)
                PopupHelper.HandleAddToCartResponsePopup(response.First(), cartAdd);
            else
                await PopupHelper.Alert("Unable to add to cart at this time. Please try again or contact us for assistance.", "Error Adding to Cart", "Close");

            Text = originalText;
            IsEnabled = true;
        }
    }
}
