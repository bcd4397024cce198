/*
 * Shows the details of one SKU, loaded when the page is navigated to. The constructor stores the
 * SKU and shows a loading placeholder. OnNavigatedTo starts the load, which records the item as
 * recently viewed and fetches its detail. On success, the placeholder is swapped for a faded-in
 * detail view and a view event is logged. On failure, the item is removed from the recent list
 * again.
 */
using ApiModels;
using System;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Views.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkuDetailPage : FirebaseContentPage, IPageNavigation
    {
        private string PartNumber { get; set; }
        private bool ReturnIfFail { get; set; }
        private AddedFromLocations AddedFrom { get; set; }
        private SimpleSku Sku { get; set; }

        /// <summary>
        /// returnIfFail decides whether a failed lookup alerts and closes the page; addedFrom is
        /// passed on to the detail view.
        /// </summary>
        public SkuDetailPage (SimpleSku sku, bool returnIfFail, AddedFromLocations addedFrom = AddedFromLocations.SearchUri)
            : base ("SkuDetail", sku?.PartNo)
        {
            Sku = sku;
            AddedFrom = addedFrom;
            ReturnIfFail = returnIfFail;

            PartNumber = sku.PartNo;
            // AppDesc is used unless it is null or empty, in which case CartDesc is used; HTML is
            // then scrubbed from the result.
            Title = sku
                .AppDesc
                .IfNullOrEmpty (sku.CartDesc)
                .ScrubHtml ();
            ToolbarHelper.Initialize (this, Device.RuntimePlatform != Device.iOS, true);

            InitializeComponent ();
            // The placeholder stays until a successful fetch clears the layout's children.
            MainStackLayout.Children.Add (new LoadingLayout () { Text = "Fetching Details", HorizontalOptions = LayoutOptions.Center, Margin = new Thickness (10d) });
        }

        public override void OnNavigatedTo (Controls.NavigationEventArgs args)
        {
            base.OnNavigatedTo (args);
            switch (args.NavigationMode) {
                case NavigationMode.Back:
                    var t = args.Page.GetType ();
                    // Returning from any other page keeps the current content without fetching
                    // again.
                    if (t == typeof (LoginPage) || t == typeof (SearchResultsPage)) {
                        HandleSkuDetailView ();
                    }
                    break;
                case NavigationMode.New:
                    HandleSkuDetailView ();
                    break;
                default:
                    break;
            }
        }

        private async void HandleSkuDetailView ()
        {
            // The item is recorded before the fetch, so the failure branch has to undo it and
            // persist again.
            StorageHelper.AddRecentlyViewedItem (Sku);
            await StorageHelper.PersistStorage ();
            var skuDetail = await ApiHelper.CurrentAccess.GetSkuDetail (PartNumber);
            if (skuDetail != null) {
                var sdv = new SkuDetailView (skuDetail, AddedFrom) { Opacity = 0d };
                MainStackLayout.Children.Clear ();
                MainStackLayout.Children.Add (sdv);
                await sdv.FadeTo (1d);
                LogFirebaseEvent (FirebaseHelper.EventTypes.View_Item_Detail, Sku);
            } else {
                StorageHelper.RemoveRecentlyViewed (PartNumber);
                await StorageHelper.PersistStorage ();
                // When ReturnIfFail is false, the page stays open with the loading placeholder
                // still shown.
                if (ReturnIfFail) {
                    await PopupHelper.Alert ("Could not find item.", "", "Close");
                    await NavigationHelper.PopAsync ();
                }
            }
        }
    }
}
