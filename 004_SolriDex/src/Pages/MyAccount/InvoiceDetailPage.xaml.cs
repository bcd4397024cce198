/*
 * Shows a single invoice looked up by its number. The constructor stores the number, builds the
 * XAML controls, then starts Init without awaiting it. Init fetches the invoice and fills the
 * header labels. It then builds a footer grid of money rows, wires the order and tracking buttons,
 * and adds one row per invoice line that opens that item's product page. MainLayout is shown only
 * when the fetch returns data; otherwise the failure handler runs. Loader is hidden in both cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiModels;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvoiceDetailPage : FirebaseContentPage
    {
        /// <summary>
        /// Set once in the constructor and used by Init as the key for the invoice lookup.
        /// </summary>
        private string InvoiceNumber { get; set; }
        private bool Loaded { get; set; }

        public InvoiceDetailPage(string invoiceNumber) : base("MyAccount-CartDetail", invoiceNumber)
        {
            Title = "Invoice Details";
            this.InvoiceNumber = invoiceNumber;
            // InitializeComponent must run before Init, because Init writes to named XAML controls
            // such as InvoiceNumberLabel and FooterView.
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Called from the constructor without being awaited, so the constructor returns at the
        /// first await and the rest of this method runs when the response arrives.
        /// </summary>
        private async void Init()
        {
            var invoiceDetails = await ApiHelper.CurrentAccess.GetInvoiceDetail(this.InvoiceNumber);
            // A null response skips all population and goes to the failure branch.
            if (invoiceDetails != null)
            {
                InvoiceNumberLabel.Text = invoiceDetails.InvoiceHeader.InvNumber;
                CompanyNameLabel.Text = invoiceDetails.CompanyName;
                PONumberLabel.Text = invoiceDetails.InvoiceHeader.PONumber.IfNullOrEmpty("N/A");
                // The "C" format renders the amount in the current culture's currency style.
                BalanceDueLabel.Text = invoiceDetails.InvoiceHeader.TotalDue.ToString("C");
                InvoiceDateLabel.Text = invoiceDetails.InvoiceHeader.InvDate.ToShortDateString();
                InvoiceDueDateLabel.Text = invoiceDetails.InvoiceHeader.NetDueDate.ToShortDateString();

                // Two-column footer with the caption in column 0 and the amount in column 1.
                // footerRow is post-incremented on each amount cell, so a row's caption and amount
                // share one index and the next row starts below.
                var footerGrid = new Grid();
                var footerRow = 0;
                if (invoiceDetails.InvoiceHeader.SubTotal != 0)
                {
                    footerGrid.Children.Add(new Label() {Text = "Sub Total"}, 0, footerRow);
                    footerGrid.Children.Add(new Label() {Text = invoiceDetails.InvoiceLines.Select(i => i.UnitPrice * i.OrdQty).Sum().ToString("C"), HorizontalOptions = LayoutOptions.End}, 1, footerRow++);
                    footerGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
                }
                // Every FooterList entry gets a row, even when its value is zero, in list order
                // between the subtotal and tax rows.
                foreach (var f in invoiceDetails.InvoiceHeader.FooterList)
                {
                    footerGrid.Children.Add(new Label() {Text = f.Description}, 0, footerRow);
                    footerGrid.Children.Add(new Label() {Text = f.ItemVal.ToString("C"), HorizontalOptions = LayoutOptions.End}, 1, footerRow++);
                    footerGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
                }
                // Each of the following amounts gets a row only when it is nonzero.
                if (invoiceDetails.InvoiceHeader.TaxTotal != 0)
                {
                    footerGrid.Children.Add(new Label() {Text = "Tax"}, 0, footerRow);
                    footerGrid.Children.Add(new Label() {Text = invoiceDetails.InvoiceHeader.TaxTotal.ToString("C"), HorizontalOptions = LayoutOptions.End}, 1, footerRow++);
                    footerGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
                }
                if (invoiceDetails.InvoiceHeader.AppliedPayment != 0)
                {
                    footerGrid.Children.Add(new Label() {Text = "Applied Payment"}, 0, footerRow);
                    footerGrid.Children.Add(new Label() {Text = invoiceDetails.InvoiceHeader.AppliedPayment.ToString("C"), HorizontalOptions = LayoutOptions.End}, 1, footerRow++);
                    footerGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
                }
                if (invoiceDetails.InvoiceHeader.PreviouslyPaid != 0)
                {
                    footerGrid.Children.Add(new Label() {Text = "Previously Paid"}, 0, footerRow);
                    footerGrid.Children.Add(new Label() {Text = invoiceDetails.InvoiceHeader.PreviouslyPaid.ToString("C"), HorizontalOptions = LayoutOptions.End}, 1, footerRow++);
                    footerGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
                }
                if (invoiceDetails.InvoiceHeader.MemoAmt != 0)
                {
                    footerGrid.Children.Add(new Label() {Text = "Memo Amt(Credit)"}, 0, footerRow);
                    footerGrid.Children.Add(new Label() {Text = invoiceDetails.InvoiceHeader.MemoAmt.ToString("C"), HorizontalOptions = LayoutOptions.End}, 1, footerRow++);
                    footerGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
                }
                if (invoiceDetails.InvoiceHeader.TermsTaken != 0)
                {
                    footerGrid.Children.Add(new Label() {Text = "Terms Taken"}, 0, footerRow);
                    footerGrid.Children.Add(new Label() {Text = invoiceDetails.InvoiceHeader.TermsTaken.ToString("C"), HorizontalOptions = LayoutOptions.End}, 1, footerRow++);
                    footerGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
                }
                // With a subtotal, one footer item and tax, and the rest zero, rows 0 to 2 are
                // used, this separator takes row 3 with a 1-unit height, and Amount Due takes row
                // 4.
                var lineRow = new HorizontalRow() {Style = StyleHelper.GetStyle("BackgroundDarkGray")};
                footerGrid.Children.Add(lineRow, 0, footerRow++);
                // The separator spans both columns so the line runs under captions and amounts.
                Grid.SetColumnSpan(lineRow, 2);
                footerGrid.RowDefinitions.Add(new RowDefinition() {Height = 1});
                footerGrid.Children.Add(new Label() {Text = "Amount Due", FontAttributes = FontAttributes.Bold, FontSize = 16}, 0, footerRow);
                // Amount Due repeats TotalDue, the same value shown in BalanceDueLabel.
                footerGrid.Children.Add(new Label() {Text = invoiceDetails.InvoiceHeader.TotalDue.ToString("C"), FontAttributes = FontAttributes.Bold, FontSize = 16, HorizontalOptions = LayoutOptions.End}, 1, footerRow++);
                footerGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});

                this.FooterView.Content = footerGrid;

                // The carrier name is appended to the label's existing text, with "N/A" when it is
                // missing.
                CarrierLabel.Text = CarrierLabel.Text + invoiceDetails.InvoiceHeader.CarrierName.IfNullOrEmpty("N/A");
                // The handler captures invoiceDetails, so the button opens the order linked to
                // this invoice.
                ViewOrderButton.Clicked += async (sender, e) =>
                {
                    await NavigationHelper.PushAsync(new OrderDetailPage(invoiceDetails.InvoiceHeader.OrdNumber));
                };

                var trackingUrl = MyAccountHelper.BuildTrackingLink(invoiceDetails.InvoiceHeader.CarrierName, invoiceDetails.InvoiceHeader.TrackingNo);
                // With a tracking link, the button opens it through Device.OpenUri and the plain
                // tracking label is hidden. Without one, the label shows the number or "N/A".
                if (!trackingUrl.IsNullOrEmpty())
                {
                    TrackingButton.Clicked += (sender, e) =>
                    {
                        Device.OpenUri(new Uri(trackingUrl));
                    };
                    TrackingNumberLabel.IsVisible = false;
                    TrackingButton.IsVisible = true;
                }
                else
                {
                    TrackingNumberLabel.Text = TrackingNumberLabel.Text + invoiceDetails.InvoiceHeader.TrackingNo.IfNullOrEmpty("N/A");
                }

                foreach (var item in invoiceDetails.InvoiceLines)
                {
                    // The quantity text adds "/UOM" only when a unit is present, e.g. 3 with unit
                    // EA gives "3/EA" and without one gives "3".
                    MyAccountHelper.InsertItemRow(DetailsGrid,
                        item.ItemID,
                        item.OrdQty + item.UOM.IfNotNullOrEmpty(() => "/" + item.UOM),
                        item.UnitPrice.ToString("C"),
                        item.ItemDesc,
                        new Command(async () =>
                        {
                            // Each command captures its own loop item, so every row opens the
                            // product page for its own ItemID and description.
                            await NavigationHelper.PushAsync(new SkuDetailPage(new SimpleSku() {PartNo = item.ItemID, AppDesc = item.ItemDesc}, true, AddedFromLocations.InvoiceDetail));
                        })
                    );
                }
                // Shown only after every control is filled, so a partly populated page is never
                // visible.
                MainLayout.IsVisible = true;
                LogFirebaseEvent(FirebaseHelper.EventTypes.View_Invoice, new Dictionary<string, string>() { { "InvoiceNumber", invoiceDetails.InvoiceHeader?.InvNumber } });
            }
            else
            {
                await NavigationHelper.HandlePageFailure("Failed to retrieve Invoice Details.", true);
            }
            // Runs after both branches, so the loader is removed whether or not the invoice
            // loaded.
            Loader.IsVisible = false;
        }
    }
}
