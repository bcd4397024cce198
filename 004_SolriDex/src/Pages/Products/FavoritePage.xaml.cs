/*
 * Lists the favorite items of one category. The constructor builds an ItemListView that uses
 * GetItems to load items and MyAccountHelper for prices, adds it to the page, then starts Init,
 * which fetches the items once, hides the loader and fills the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiModels;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritePage
    {
        private FavoriteCategories Category { get; set; }
        private ItemListView ItemList { get; set; }

        public FavoritePage(FavoriteCategories category) : base("FavoritesCategory", category?.CatName)
        {
            Title = $"Favorites: {category.CatName}";

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                ToolbarHelper.Initialize(this);

            Category = category;
            ItemList = new ItemListView(AddedFromLocations.FavoriteModal,
                true,
                GetItems,
                MyAccountHelper.GetPriceForFavoriteItems);
            // InitializeComponent creates the XAML-named elements, so it has to run before
            // MainStackLayout is used on the next line.
            InitializeComponent();
            MainStackLayout.Children.Add(ItemList);

            // Init is async void and is not awaited, so the constructor returns before the items
            // arrive.
            Init();
        }

        private async Task<IEnumerable<SimpleSku>> GetItems()
        {
            var items = await MyAccountHelper.GetFavoriteItems(Category.CatId);

            // A null or empty result shows the NoneFound message.
            if (items == null || items.Count() <= 0) NoneFound.IsVisible = true;
            else NoneFound.IsVisible = false;

            return items;
        }

        private async void Init()
        {
            var items = await GetItems();

            // The loader is hidden even when no items came back, leaving NoneFound visible
            // instead.
            Loader.IsVisible = false;

            if (items != null && items.Count() > 0)
                ItemList.AddItemsToList(items);
        }
    }
}
