/*
 * Fills one order-tracking row from an OrderTrackingDataModel and attaches tap handlers that open
 * the order page, the invoice page or a carrier tracking link. Every handler raises Navigated
 * first and then navigates. The invoice and tracking taps are attached only when their data
 * exists; otherwise the labels show "N/A".
 */
using System;
using ApiModels;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.MyAccount;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTrackingItemView : ContentView
    {
        /// <summary>
        /// Raised with a null argument by each tap handler before its navigation starts.
        /// </summary>
        public EventHandler Navigated {get;set;}
        
        public OrderTrackingItemView(OrderTrackingDataModel order)
        {
            InitializeComponent();

            OrderNumberLabel.Text = order.OrderNumber;
            OrderNumberLabel.TextColor = StyleHelper.GetDefaultColor("Primary");

            OrderInfo.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    Navigated?.Invoke(this, null);

                    await NavigationHelper.PushAsync(new OrderDetailPage(order.OrderNumber));
                })
            });

            InvoiceNumberLabel.Text = order.InvNumber.IfNullOrEmpty("N/A");
            // Stays "N/A" unless an invoice number exists, in which case the block below replaces
            // it.
            InvoiceAmountLabel.Text = "N/A";

            // The invoice tap and the primary colour are added only when there is an invoice
            // number, so an "N/A" invoice cannot be tapped.
            if (!order.InvNumber.IsNullOrEmpty())
            {
                InvoiceInfo.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(async () =>
                    {
                        Navigated?.Invoke(this, null);

                        await NavigationHelper.PushAsync(new InvoiceDetailPage(order.InvNumber)); 
                    })
                });

                InvoiceNumberLabel.TextColor = StyleHelper.GetDefaultColor("Primary");
                // "C" uses the current culture's currency format, e.g. 12.5 becomes "$12.50" under
                // en-US.
                InvoiceAmountLabel.Text = order.InvoiceAmount.ToString("C");
            }

            // Appends to the label's existing text rather than replacing it.
            TrackingLabel.Text += order.Carrier.IfNullOrEmpty("N/A");
            TrackingNumberLabel.Text = order.TrackingNumber.IfNullOrEmpty("N/A");

            var trackingLink = MyAccountHelper.BuildTrackingLink(order.Carrier, order.TrackingNumber);

            // With no link, the tracking number keeps its default colour and gets no tap handler.
            if (!trackingLink.IsNullOrEmpty())
            {
                TrackingNumberLabel.TextColor = StyleHelper.GetDefaultColor("Secondary");

                TrackingStack.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,

                    Command = new Command(() =>
                    {
                        Navigated?.Invoke(this, null);

                        // new Uri throws if trackingLink does not parse as an absolute URI.
                        Device.OpenUri(new Uri(trackingLink));
                    })
                });
            }
        }
    }
}
