/*
 * Loads the accessories for one item from the API and shows them in a list view that is inserted
 * into the XAML layout. The constructor hands GetItems to the list view and starts Init without
 * waiting for it. Init fetches once, hides the loader and adds any results. Each call to GetItems
 * shows or hides the empty-state label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiModels;
using SolriDex.Controls;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessoriesPage : FirebaseContentPage
    {
        private readonly string ItemId;
        private ItemListView ItemList { get; set; }

        public AccessoriesPage(string itemId)
        {
            Title = "Item Accessories";
            ItemId = itemId;

            ItemList = new ItemListView(AddedFromLocations.Accessories_Page, true, GetItems);

            // MainStackLayout is only available after the XAML is loaded, so the list has to be
            // added after this call.
            InitializeComponent();

            MainStackLayout.Children.Add(ItemList);

            Init();
        }

        private async void Init()
        {
            var resp = await GetItems();

            Loader.IsVisible = false;

            // A null or empty response adds nothing, and GetItems has already shown NoneFound for
            // that case.
            if (resp != null && resp.Count() > 0)
            {
                ItemList.AddItemsToList(resp);
            }
        }

        private async Task<IEnumerable<SimpleSku>> GetItems()
        {
            var resp = await ApiHelper.CurrentAccess.GetItemAccessories(ItemId);

            if (resp != null && resp.Count() > 0)
            {
                NoneFound.IsVisible = false;
            }
            else
            {
                NoneFound.IsVisible = true;
            }

            return resp;
        }
    }
}
