/*
 * A button that opens an add-to-favorites popup for its bound SKU and records an analytics event.
 * It declares its own Text bindable property, defaulting to "Add to Favorites", and copies every
 * new value down to the base button's Text so the shown caption follows it. A click builds the
 * popup view, gets its dialog and attaches it back to the view, then shows it through PopupHelper.
 * After that it logs the item code to FirebaseHelper.
 */
using System.Collections.Generic;
using ApiModels;
using Rg.Plugins.Popup.Contracts;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Views.Products;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class AddToFavoritesButton : CustomButton
    {
        #region BINDABLE PROPERTIES
        /// <summary>
        /// This hides the base Text, so the change callback is what makes a bound value actually
        /// appear on the button.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AddToFavoritesButton), "Add to Favorites", propertyChanged: (b, o, n) => ((AddToFavoritesButton)b).UpdateBaseText((string)n));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly BindableProperty SkuProperty = BindableProperty.Create(nameof(Sku), typeof(SkuDetailModel), typeof(AddToCartButton));

        public SkuDetailModel Sku
        {
            get => (SkuDetailModel)GetValue(SkuProperty);
            set => SetValue(SkuProperty, value);
        }
        #endregion

        public AddToFavoritesButton()
        {
            // The default value never raises the change callback, so the constructor pushes it to
            // the base caption itself.
            UpdateBaseText(Text);
            Init();
        }

        private void UpdateBaseText(string text)
        {
            base.Text = text;
        }

        private void Init()
        {
            Clicked += AddToFavoritesButton_Clicked;
        }

        private async void AddToFavoritesButton_Clicked(object sender, System.EventArgs e)
        {
            var addToFavoritesPopup = new AddToFavoritesPopupView { Sku = this.Sku };

            var alert = addToFavoritesPopup.GetAlertDialog();
            // The view keeps a reference to the dialog it is shown in.
            addToFavoritesPopup.Dialog = alert;

            // The event is logged only after this await returns, and Sku must be non-null for its
            // ItemCode to be read.
            await PopupHelper.AddPopup(alert, true);

            FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Add_To_Favorites_Popup_Opened, new Dictionary<string, string>
            {
                { "PartNumber", Sku.ItemCode }
            });
        }
    }
}
