/*
 * Shows one order's details. The constructor sets the title, builds the XAML layout and starts
 * fetching the order by number. When the result arrives it fills the labels, adds one item row per
 * line item and, if there are invoices, a tappable invoice list. Item rows push a SKU detail page
 * and invoice rows push an invoice detail page. If the order or its order info is null, the
 * navigation helper's failure handling runs instead. The loader is hidden on both paths.
 */
using ApiModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Products;

namespace SolriDex.Pages.MyAccount
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderDetailPage : FirebaseContentPage
	{
		public OrderDetailPage (string orderNumber) : base("MyAccount-OrderDetail", orderNumber)
		{
			SetTitle(orderNumber);

			// Must run before the fetch starts, so that the named controls FillOrderData writes to
			// already exist.
			InitializeComponent();
			
			GetOrderData(orderNumber);
		}

		private void SetTitle(string orderNumber)
		{
			Title = "Order - " + orderNumber;
		}

		/// <summary>
		/// The constructor cannot await, so it returns before the data arrives. The loader stays
		/// visible until FillOrderData finishes.
		/// </summary>
		private async void GetOrderData(string orderNumber)
		{
		    var order = await ApiHelper.CurrentAccess.GetOrderDetailV2(orderNumber);
		    FillOrderData(order);
		}

		private async void FillOrderData(OrderViewModel order)
		{
		    if (order != null && order.OrderInfo != null)
		    {
		        ShipToAddressLabel.Text = order.OrderInfo.Address.FormatAddressMultiline();
		        OrderNumberLabel.Text = order.OrderInfo.OrderNo;
		        OrderDateLabel.Text = order.OrderInfo.OrderDate.ToLongDateString() + ", " +
		                              order.OrderInfo.OrderDate.ToShortTimeString();
		        PONumberLabel.Text = order.OrderInfo.PONumber;
		        ShipInstructionLabel.Text = order.OrderInfo.ShipInstr;

		        foreach(var item in order.OrderInfo.ItemList)
		        {
		            // The quantity text is Qty followed by "/" and the unit from the lambda; for
		            // example, 5 and "EA" give "5/EA". The price is formatted as currency in the
		            // current culture.
		            MyAccountHelper.InsertItemRow(DetailGrid, item.ItemCode,
		                item.Qty + item.UOM.IfNotNullOrEmpty(() => "/" + item.UOM), item.Price.ToString("C"),
		                item.Description,
		                new Command(async () =>
		                {
		                    await NavigationHelper.PushAsync(new SkuDetailPage(
		                        new SimpleSku
		                        {
		                            PartNo = item.ItemCode,
		                            AppDesc = item.Description
		                        },
		                        true, AddedFromLocations.Orders));
		                }));
		        }

		        // Starts at 1, so row 0 stays free. Each invoice uses two rows, a content row and
		        // a separator row, so the invoice at index n takes rows 1+2n and 2+2n; the second
		        // invoice takes rows 3 and 4.
		        int row = 1;
		        if (order.OrderInfo.Invoices != null && order.OrderInfo.Invoices.Count > 0)
		        {
		            RelatedInvoicesStack.IsVisible = true;

		            foreach (var invoice in order.OrderInfo.Invoices)
		            {
		                InvoiceGrid.Children.Add(new Label
		                {
		                    Text = invoice.InvDate.ToShortDateString(),
		                    VerticalOptions = LayoutOptions.Center,
		                    FontSize = 12,
		                    Margin = new Thickness(10, 0, 0, 0),
		                }, 0, row);
		                InvoiceGrid.Children.Add(new Label
		                {
		                    Text = invoice.InvNumber,
		                    VerticalOptions = LayoutOptions.Center,
		                    FontSize = 12,
		                }, 1, row);
		                InvoiceGrid.Children.Add(new Label
		                {
		                    Text = invoice.TrackingNo.IfNullOrEmpty("N/A"),
		                    VerticalOptions = LayoutOptions.Center,
		                    HorizontalOptions = LayoutOptions.End,
		                    FontSize = 12,
		                    Margin = new Thickness(0, 0, 10, 0),
		                    LineBreakMode = LineBreakMode.TailTruncation,
		                }, 2, row);
		                InvoiceGrid.Children.Add(new Image
		                {
		                    Source = "angleDown.png",
		                    HorizontalOptions = LayoutOptions.End,
		                    VerticalOptions = LayoutOptions.Center,
		                    WidthRequest = 20,
		                    Opacity = 0.5,
		                    Rotation = -90,
		                    Margin = new Thickness(0, 0, 10, 0),
		                }, 3, row);

		                // Star height for the content row. The separator row gets a fixed height
		                // of 1 further down.
		                InvoiceGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star});

		                // Spans all four columns and is added after the cell's labels and image,
		                // so it sits on top and takes a tap anywhere on the row.
		                ContentView cv = new ContentView
		                {
		                    HorizontalOptions = LayoutOptions.FillAndExpand,
		                    VerticalOptions = LayoutOptions.FillAndExpand,
		                };
		                // Places the tap overlay on the content row, then moves row on to the
		                // separator row.
		                InvoiceGrid.Children.Add(cv, 0, row++);
		                Grid.SetColumnSpan(cv, 4);
		                cv.GestureRecognizers.Add(new TapGestureRecognizer
		                {
		                    NumberOfTapsRequired = 1,
		                    Command = new Command(async () =>
		                    {
		                        // Each command captures its own loop invoice, so every row opens
		                        // its own invoice number.
		                        await NavigationHelper.PushAsync(new InvoiceDetailPage(invoice.InvNumber));
		                    })
		                });
		                HorizontalRow separator = new HorizontalRow();
		                InvoiceGrid.Children.Add(separator, 0, row++);
		                Grid.SetColumnSpan(separator, 4);
		                InvoiceGrid.RowDefinitions.Add(new RowDefinition {Height = 1});
		            }
		        }

		        // Shown only on success, together with the view event logged with the order and PO
		        // numbers.
		        MainLayout.IsVisible = true;
		        LogFirebaseEvent(FirebaseHelper.EventTypes.View_Order,
		            new Dictionary<string, string>
		            {
		                {"OrderNumber", order.OrderInfo.OrderNo},
		                {"PONumber", order.OrderInfo.PONumber}
		            }
		        );
		    }
		    else
		    {
		        await NavigationHelper.HandlePageFailure("Failed to load order, please try again.", true);
		    }

		    // Reached after either branch, including after the awaited failure handling.
		    Loader.IsVisible = false;
		}
	}
}
