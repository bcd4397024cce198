/*
 * Shows the account's frequently purchased items as a vertical stack of header, loading indicator,
 * empty-result banner and item list. The constructor builds these views, then starts Init without
 * awaiting it, so the page appears while the first load is still running. GetItems fetches from
 * ApiHelper.CurrentAccess and switches between the header and the banner. It is handed to the list
 * as well as used by Init. Init awaits the first fetch, hides the loading indicator and fills the
 * list when items came back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex;
using Xamarin.Forms;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Controls.Interface;
using ApiModels;

namespace SolriDex.Pages.MyAccount
{
    public class FrequentPurchasesPage : Controls.FirebaseContentPage
    {
        #region Private Properties
        private StackLayout MainStackLayout { get; set; }
        private StackLayout NoneFound { get; set; }
        private StackLayout TopText { get; set; }
        private ItemListView ItemList { get; set; }
        private Controls.Interface.LoadingLayout LoadingLayout { get; set; }
        #endregion

        #region Constructor
        public FrequentPurchasesPage()
        {
            // The header and banner start hidden and the loading indicator starts visible, so only
            // the indicator shows until the first fetch ends.
            Title = "Frequent Purchases";

            LoadingLayout = new LoadingLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20)
            };

            TopText = new StackLayout
            {
                BackgroundColor = StyleHelper.GetDefaultColor("PrimaryDark"),
                Padding = new Thickness(10),
                Children =
                {
                    new Label{
                        Text="Top Items Purchased by You",
                        FontAttributes= FontAttributes.Bold,
                        TextColor = Color.White,
                        FontSize = 16
                    },
                    new Label{
                        Text="This item list represents the top 25 items purchased on this account.",
                        TextColor= StyleHelper.GetDefaultColor("LightGray"),
                        FontSize= 12,
                    }
                },
                IsVisible = false
            };

            NoneFound = new StackLayout
            {
                Style = StyleHelper.GetStyle("BackgroundDanger"),
                Margin = new Thickness(10),
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Image
                    {
                        Source = "error_red.png",
                        WidthRequest = 20
                    },
                    new Label
                    {
                        Text = "No Frequently Purchased items found!",
                        Style = StyleHelper.GetStyle("LabelDanger")
                    }
                },
                IsVisible = false
            };

            // GetItems is passed as a delegate, so any call the list makes to it also resets the
            // header and banner visibility.
            ItemList = new ItemListView(AddedFromLocations.FrequentItems, true, GetItems);

            MainStackLayout = new StackLayout
            {
                Children = {
                    TopText,
                    LoadingLayout,
                    NoneFound,
                    ItemList
                },
                Spacing = 0
            };

            Content = MainStackLayout;

            // Init is async void, so the constructor returns as soon as Init reaches its first
            // await.
            Init();
        }
        #endregion

        async Task<IEnumerable<SimpleSku>> GetItems()
        {
            var result = await ApiHelper.CurrentAccess.GetFrequentlyPurchased();

            // A null result and an empty one both count as nothing found: either way the header
            // hides and the red banner shows.
            if(result != null && result.Count() > 0){
                TopText.IsVisible = true;
                NoneFound.IsVisible = false;
            }else{
                TopText.IsVisible = false;
                NoneFound.IsVisible = true;
            }

            return result;
        }

        async void Init()
        {
            var skus = await GetItems();

            // The indicator hides whatever the result was, after GetItems has already chosen
            // between header and banner.
            LoadingLayout.IsVisible = false;
            // GetItems passes its result through unchanged, null included, so the check is
            // repeated here before items are added.
            if (skus != null && skus.Count() > 0)
            {
                ItemList.AddItemsToList(skus);
            }
        }
    }
}
