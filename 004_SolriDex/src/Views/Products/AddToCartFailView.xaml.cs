/*
 * Shows why adding an item to the cart failed, using the status message from the cart response,
 * and closes its popup when the close button is pressed. Whoever shows the view can set the owning
 * dialog so that the close button removes exactly that popup.
 */
using System;
using ApiModels;
using CustomAlertDialogs;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddToCartFailView : ContentView
    {
        public AlertDialogBase ThisDialog { get; set; }

        public AddToCartFailView(AddToCartResponse response)
        {
            InitializeComponent();
            // An empty status message hides the label instead of leaving a blank line.
            if(!response.StatusMessage.IsNullOrEmpty())
            {
                FailedMessage.Text = response.StatusMessage;
            }
            else
            {
                FailedMessage.IsVisible = false;
            }
            CloseButton.Clicked += CloseButton_Clicked;
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // With no owning dialog set, the close button falls back to removing whichever popup
            // was opened last.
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
