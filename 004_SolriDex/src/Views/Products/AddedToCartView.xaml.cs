/*
 * Builds the body of the popup shown after an item is added to the cart. When the response carries
 * suggested items, it lists them under a prompt. Otherwise it hides the title and shows a
 * confirmation icon and message. Both buttons close the popup through ClosePopup, and the
 * view-cart button then opens the cart page.
 */
using ApiModels;
using CustomAlertDialogs;
using System;
using System.Linq;
using SolriDex.Controls.Interface;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Pages.Checkout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddedToCartView : ContentView
    {
        /// <summary>
        /// The dialog that hosts this view; when it is null, ClosePopup removes the most recent
        /// popup instead.
        /// </summary>
        public AlertDialogBase ThisDialog { get; set; }

        public AddedToCartView(AddToCartResponse response)
        {
            InitializeComponent();

            // A null response and an empty suggestion list both lead to the plain confirmation
            // branch.
            if (response != null && response.AdditionalItemList.Count() > 0)
            {
                DialogBodyStack.Children.Add(new Label() { Text = "You might also be interested in...", FontSize = 14, Margin = new Thickness(0, 0, 0, 15) });

                foreach (SimpleSku sku in response.AdditionalItemList)
                {
                    // The second argument is true for every sku except the last one; with three
                    // suggestions, the first two get true and the third gets false.
                    SuggestedItemView suggestion = new SuggestedItemView(sku, sku != response.AdditionalItemList.Last()) { Popup = ThisDialog };
                    DialogBodyStack.Children.Add(suggestion);
                }
            }
            else
            {
                DialogTitle.IsVisible = false;

                DialogBodyStack.Children.Add(new StackLayout
                {
                    Padding = new Thickness(15),
                    Children =
                    {
                        new Image() { Source = "checkoutIcon.png", WidthRequest = 80, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(10) },
                        new Label() { Text = "Item Added To Cart!", HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(10) }
                    }
                });
            }

            ContinueButton.Clicked += ContinueButton_Clicked;
            ViewCartButton.Clicked += ViewCartButton_Clicked;

        }

        private async void ViewCartButton_Clicked(object sender, EventArgs e)
        {
            // The popup is removed before the cart page is pushed.
            await ClosePopup();

            await NavigationHelper.PushAsync(new CartPage());
        }

        private async void ContinueButton_Clicked(object sender, EventArgs e)
        {
            await ClosePopup();
        }

        private async System.Threading.Tasks.Task ClosePopup()
        {
            if (ThisDialog == null)
            {
                await PopupHelper.RemoveLastPopup(true);
            }
            else
            {
                await PopupHelper.RemovePopup(ThisDialog, true);
            }
        }
    }
}
