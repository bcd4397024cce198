/*
 * Shows per-branch stock for one part number, using data either fetched through ApiHelper or
 * passed in by the caller. Both constructors first call BuildPage, which puts a loading indicator
 * inside a scroll view. FillInventoryInfo then clears that layout and fills it with a quantity
 * label and a branch label for each inventory line. For assemblies it also adds a made-to-order
 * banner. GetInventoryQtyDisplay is public and static, so the quantity text can be formatted
 * without a page instance.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Products
{
    public class InventoryDetailPage : FirebaseContentPage
    {
        /// <summary>
        /// Page body: it starts with only the loading indicator and is cleared and refilled once
        /// inventory data is available.
        /// </summary>
        private StackLayout MainStackLayout { get; set; }

        /// <summary>
        /// GetInventoryInfo is async void, so this constructor returns while the loading indicator
        /// is still showing.
        /// </summary>
        public InventoryDetailPage(string partNumber, string inventoryId = null) : base("InventoryDetails", partNumber)
        {
            BuildPage(partNumber);

            GetInventoryInfo(inventoryId, partNumber);
        }

        /// <summary>
        /// Uses an already loaded model, so no request is made and no view event is logged.
        /// </summary>
        public InventoryDetailPage(string partNumber, InventoryDetailModel inventory) : base("InventoryDetails", partNumber)
        {
            BuildPage(partNumber);

            FillInventoryInfo(inventory.InvLines, inventory.IsAssembly);
        }

        private void BuildPage(string partNumber)
        {
            Title = $"Item Inventory: {partNumber}";
            MainStackLayout = new StackLayout { Children = { new LoadingLayout { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(20) } } };
            Content = new CustomScrollView { Content = MainStackLayout };
        }

        private async void GetInventoryInfo(string inventoryId, string partNumber)
        {
            InventoryDetailModel inventory = await ApiHelper.CurrentAccess.GetInventoryDetail(inventoryId, partNumber, "0");

            // The Firebase view event is logged only when data arrives; a null result goes to the
            // page-failure handler instead.
            if (inventory != null)
            {
                FillInventoryInfo(inventory.InvLines, inventory.IsAssembly);

                LogFirebaseEvent(FirebaseHelper.EventTypes.View_Item_Inventory_Detail, new Dictionary<string, string>()
                {
                    { "InventoryId", inventoryId },
                    { "PartNumber", partNumber }
                });
            }
            else
            {
                await NavigationHelper.HandlePageFailure("Failed to retrieve Inventory information.");
            }
        }

        private void FillInventoryInfo(IEnumerable<InventoryDetailLineModel> items, bool isAssembly)
        {
            StackLayout root = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            Color black = StyleHelper.GetDefaultColor("Black");
            Color gray = StyleHelper.GetDefaultColor("DarkerGray");
            Color textInfo = StyleHelper.GetDefaultColor("TextInfo");
            Color backgroundInfo = StyleHelper.GetDefaultColor("BackgroundInfo");

            ApiModels.Settings settings = StorageHelper.GetSiteSettings();

            // Clearing here removes the loading indicator. The banner is added before root, so it
            // sits above the line list; with no lines, only the banner (if any) remains.
            MainStackLayout.Children.Clear();
            foreach (var line in items)
            {
                root.Children.Add(new Label { Text = GetInventoryQtyDisplay(line, settings), TextColor = black, Margin = new Thickness(20, 15, 20, 0) });
                root.Children.Add(new Label { Text = line.LocDetail.BranchName.IfNullOrEmpty("N/A"), TextColor = gray, Margin = new Thickness(20, 0, 20, 15) });
            }

            if (isAssembly)
            {
                MainStackLayout.Children.Add(new ContentView
                {
                    Content = new StackLayout
                    {
                        Children =
                    {
                        new Image{Source = "infoIconInfo", WidthRequest = 20, HeightRequest=20},
                        new Label{Text = "This item is made to order.", TextColor = textInfo, Margin = new Thickness(5, 0, 0, 0)}
                    },
                        Orientation = StackOrientation.Horizontal
                    },
                    BackgroundColor = backgroundInfo,
                    Padding = new Thickness(15),
                    Margin = new Thickness(0)
                });
            }

            MainStackLayout.Children.Add(root);
        }

        /// <summary>
        /// Builds the stock text for one line. With Avail 12, MaxInventoryQtyToShow 10 and Uom "EA"
        /// the result is "12+/EA in stock": the real count is still shown, and "+" is appended only
        /// when it exceeds the setting. An Avail of zero or below gives "Not in stock".
        /// </summary>
        public static string GetInventoryQtyDisplay(InventoryDetailLineModel line, ApiModels.Settings settings)
        {
            string quantity = "";

            if (line.Avail > 0)
            {
                quantity = line.Avail.ToString() + (line.Avail > settings.MaxInventoryQtyToShow ? "+" : "") + $"/{line.Uom}";
            }
            else
            {
                quantity = "Not";
            }

            return $"{quantity} in stock";
        }

    }
}
