/*
 * Shows one OrderTrackingItemView per order inside the XAML scroll view and closes the hosting
 * popup when any item raises Navigated or when the footer command runs. Closing passes Popup to
 * PopupHelper.RemovePopup, so the creator must set Popup after construction.
 */
using ApiModels;
using CustomAlertDialogs;
using System;
using System.Collections.Generic;
using SolriDex.Helpers;
using SolriDex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTrackerPopupView : ContentView
    {
        /// <summary>
        /// Assigned by whoever shows the dialog; it is the target that both close paths remove.
        /// </summary>
        public AlertDialogBase Popup { get; set; }
        public OrderTrackerPopupView(IEnumerable<OrderTrackingDataModel> orders)
        {
            InitializeComponent();

            var itemsstack = new StackLayout();
            foreach (var order in orders)
            {
                var itemOrder = new OrderTrackingItemView(order);
                // Navigating from any order item also dismisses the whole tracker.
                itemOrder.Navigated += CloseButton_Clicked;
                itemsstack.Children.Add(itemOrder);
            }

            MainScrollView.Content = itemsstack;
            // The footer command reuses the same close handler, passing this view as sender and
            // null event arguments.
            MainStackLayout.Children.Add(new Controls.Interface.PopupFooter(null, new Command(() => { CloseButton_Clicked(this, null); }), "OK", "Close"));
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            await PopupHelper.RemovePopup(Popup, true);
        }
    }
}
