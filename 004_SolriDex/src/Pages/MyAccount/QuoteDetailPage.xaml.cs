/*
 * Loads and shows the details of one quote. The constructor sets the title, wires the submit
 * button and starts an asynchronous load. The load fills labels and an item grid from the quote
 * API, reveals the main layout and logs a view event. When the result or its order info is null,
 * it reports a page failure instead. Submit opens a popup view for the same quote number.
 */
namespace SolriDex.Pages.MyAccount {
	using System;
	using ApiModels;
	using global::Xamarin.Forms;
	using global::Xamarin.Forms.Xaml;
	using SolriDex.Helpers;
	using SolriDex.Models;
	using SolriDex.Pages.Products;
	using SolriDex.Views.MyAccount;
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuoteDetailPage : global::SolriDex.Controls.FirebaseContentPage {
		
		private string QuoteNumber { get; set; }
		
		public QuoteDetailPage(string quoteNumber) : 
				base("MyAccount-QuoteDetail", quoteNumber) {
			this.QuoteNumber = quoteNumber;
			this.Title = ("Quote - " + quoteNumber);
			this.InitializeComponent();
			this.SubmitQuoteButton.Clicked += this.SubmitQuoteButton_Clicked;
			// Init is async void and not awaited, so the constructor returns before the data
			// arrives; MainLayout is only made visible once the load succeeds.
			this.Init();
		}
		
		private async void SubmitQuoteButton_Clicked(object sender, System.EventArgs e) {
			SubmitQuoteView CellView = new SubmitQuoteView(this.QuoteNumber);
			CustomAlertDialogs.AlertDialogBase popup = CellView.GetAlertDialog();
			CellView.Popup = popup;
			// The appearing handler is attached before AddPopup so it fires when the popup is
			// first shown.
			popup.Appearing += CellView.OnAppearing;
			await SolriDex.Helpers.PopupHelper.AddPopup(popup);
		}
		
		private async void Init() {
			OrderViewModel results = await ApiHelper.CurrentAccess.GetQuoteDetailV2(this.QuoteNumber);
			if (((results != null) 
						&& (results.OrderInfo != null))) {
				this.ShipToAddressLabel.Text = results.OrderInfo.Address.FormatAddressMultiline();
				this.QuoteNumberLabel.Text = results.OrderInfo.OrderNo;
				this.DateLabel.Text = (results.OrderInfo.OrderDate.ToLongDateString() + (", " + results.OrderInfo.OrderDate.ToShortTimeString()));
				this.POLabel.Text = results.OrderInfo.PONumber;
				this.ShipInstructionsLabel.Text = results.OrderInfo.ShipInstr;
				this.SubTotalLabel.Text = results.Total.ToString("C");
				// The instructions stack is only ever turned on here, never hidden, so it keeps
				// whatever visibility the page starts with.
				if (!results.OrderInfo.ShipInstr.IsNullOrEmpty()) {
					this.ShipInstructionsStack.IsVisible = true;
				}
				foreach (OrdInfoLineViewModel item in results.OrderInfo.ItemList) {
					// Quantity text joins Qty and UOM: Qty 5 with UOM "EA" gives "5/EA", and an
					// empty UOM gives "5". Each row's command opens the SKU detail page for that
					// row's item code and description.
					MyAccountHelper.InsertItemRow(this.QuoteDetailGrid, item.ItemCode, (item.Qty + item.UOM.IfNotNullOrEmpty(() => ("/" + item.UOM))), item.Price.ToString("C"), item.Description, new Command(async () => await NavigationHelper.PushAsync(new SkuDetailPage(new SimpleSku {
						PartNo = item.ItemCode,
						AppDesc = item.Description,
					}, true, AddedFromLocations.SkuDetailBestFitPopup))));
				}
				this.MainLayout.IsVisible = true;
				this.LogFirebaseEvent(FirebaseHelper.EventTypes.View_Quote, new System.Collections.Generic.Dictionary<string, string> {
						{
							"QuoteNumber",
							this.QuoteNumber},
						{
							"PONumber",
							results.OrderInfo.PONumber},
						{
							"OrderNumber",
							results.OrderInfo.OrderNo}});
			}
			else {
				await NavigationHelper.HandlePageFailure("Failed to retrieve quote.");
			}
			// This runs on both paths, after the failure handler has been awaited.
			this.Loader.IsVisible = false;
		}
	}
}
