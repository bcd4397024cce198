/*
 * Shows product categories as a three-column grid of tappable tiles and navigates when one is
 * chosen. The categories come from the constructor or, when none were given, from an API call
 * keyed by the view's category id. FillCategories builds a new grid each time and swaps it into
 * MainStackLayout in place of the previous one, showing a loading indicator while it works.
 * Tapping a tile either opens a page for that category's sub-categories or runs a category-only
 * search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiModels;
using SolriDex.Controls.Products;
using SolriDex.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Products {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriesView : ContentView {
        public List<CategoryNode> Categories {
            get; set;
        }
        public Grid CategoryGrid {
            get; set;
        }
        private string CategoryId {
            get; set;
        }
        private int GridWidth {
            get; } = 3;

        /// <summary>
        /// A null cats gives an empty list, so a later LoadCategories call goes to the API; the
        /// starting CategoryGrid is not yet in the layout.
        /// </summary>
        public CategoriesView(string categoryId = null, IEnumerable<CategoryNode> cats = null) {
            CategoryId = categoryId;
            CategoryGrid = new Grid();
            Categories = cats != null ? cats.ToList() : new List<CategoryNode>();
            InitializeComponent();
        }

        public void LoadCategories() {
            // Only an empty or unset list triggers the API fetch; categories that were supplied
            // are rendered as they are.
            bool getFromApi = (Categories == null || Categories.Count() == 0);
            FillCategories(getFromApi);
        }

        public async void FillCategories(bool getFromApi) {
            // Pinning the height to its current value keeps the layout from collapsing while the
            // old grid is removed; the closing reset to -1 returns it to automatic sizing.
            MainStackLayout.HeightRequest = MainStackLayout.Height;
            ShowLoader();

            List<CategoryNode> catsFromApi = null;
            if (getFromApi) catsFromApi = (await ApiHelper.CurrentAccess.GetCategories(this.CategoryId, true))?.ToList();
            Grid catGrid = new Grid();

            // If no fetch was made, or the API returned null, the existing list is kept.
            Categories = catsFromApi ?? this.Categories;

            int x = 0; int y = 0;
            Xamarin.Forms.Style boxStyle = StyleHelper.GetStyle("CategoryBox");
            Xamarin.Forms.Style labelStyle = StyleHelper.GetStyle("CategoryLabel");

            foreach (CategoryNode cat in Categories) {
                // Fills rows left to right: with GridWidth 3, the fourth category wraps to column
                // 0 of row 1, so seven categories take three rows and the last row holds one tile.
                if (x >= GridWidth) {
                    x = 0;
                    ++y;
                }
                CategoryNodeView catView = new CategoryNodeView(cat, boxStyle, labelStyle);
                catView.CategorySelected +=
                    (object sender, CategoryNodeView.CategorySelectedEventArgs args) => {
                        if (args != null) {
                            CategoryNodeView.CategorySelectedEventArgs e = args;
                            Category_Selected(e.CategoryId, e.HasSubCats);
                        }
                    };
                catGrid.Children.Add(catView, x++, y);
            }

            // remove previous grid and add the current
            if (MainStackLayout.Children.Contains(CategoryGrid))
                MainStackLayout.Children.Remove(CategoryGrid);
            CategoryGrid = catGrid;
            MainStackLayout.Children.Add(CategoryGrid);

            HideLoader();
            MainStackLayout.HeightRequest = -1;
        }


        /// <summary>
        /// catId must match the UID of a loaded category; for the search branch it must also parse
        /// as a long.
        /// </summary>
        private async void Category_Selected(string catId, bool showSubCats) {
            if (showSubCats) {
                await NavigationHelper. PushAsync(
                    new CategoriesPage(
                        Categories.Find(c => c.UID == catId)  // use the category's sub-cats
                        )
                    );
            }
            else {
                // do subcat based search
                await NavigationHelper.PushAsync(
                         new SearchResultsPage(
                            new SearchItemsParams {
                                CategoryId = Convert.ToInt64(catId),
                                CategoryOnlySearch = true,
                                Type = "Full",
                                ResultsPerPage = App.AppConfig.SearchResultsPerPage,
                            },
                            Categories.Find(c => c.UID == catId).Name,
                            false,
                            false
                        )
                );
            }
        }

        private void HideLoader() {
            // Dispatched to the main thread so the indicator can be toggled from any calling
            // thread.
            Device.BeginInvokeOnMainThread(() => {
                LoadingIndicator.IsVisible = false;
            });
        }

        private void ShowLoader() {
            Device.BeginInvokeOnMainThread(() => {
                LoadingIndicator.IsVisible = true;
            });
        }
    }
}
