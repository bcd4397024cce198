/*
 * Lets the user choose which favorites categories a product SKU belongs to, optionally create a
 * new category, and sync the result with the API. The constructor starts Init, which loads every
 * category and the current user together and adds one toggle row per category. Setting Sku
 * separately loads the categories already holding that item. Both paths end in PreselectCats,
 * which acts only once both loads have finished, so they may complete in either order. Save sends
 * add or remove calls only where a toggle differs from the applied list, and the popup closes only
 * if none of them failed.
 */
using ApiModels;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolriDex.Controls.Products;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.Products
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddToFavoritesPopupView : ContentView
    {
        #region Public Properties

        /// <summary>
        /// When Sku changes, this fetches the ids of categories already holding the item code,
        /// stores them in AppliedFavorites, shows the code, and retries preselection.
        /// </summary>
        public static readonly BindableProperty SkuProperty = BindableProperty.Create("Sku", typeof(SkuDetailModel), typeof(AddToFavoritesPopupView), null,
            BindingMode.OneWay, null, async (b, o, n) => {
                var _This = (AddToFavoritesPopupView)b;
                var newVal = (SkuDetailModel)n;
                var appliedCats = await ApiHelper.CurrentAccess.GetFavoriteCategoriesForItem(newVal.ItemCode);
                _This.AppliedFavorites = appliedCats.ToList();
                _This.PartNumberLabel.Text = newVal.ItemCode;
                _This.PreselectCats();
            });

        public SkuDetailModel Sku
        {
            get => (SkuDetailModel)GetValue(SkuProperty);
            set => SetValue(SkuProperty, value);
        }

        public CustomAlertDialogs.AlertDialogBase Dialog { get; set; }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Holds one entry per row in CategoryListLayout, in the same order; Save walks this list.
        /// </summary>
        private List<FavoritesCategorySelectItem> CategorySelectors { get; set; }
        private FavoritesReturnModel FavoritesData { get; set; }
        /// <summary>
        /// Category ids kept as strings and compared against CatId.ToString(); after each
        /// successful add or remove it is updated to match the server.
        /// </summary>
        private List<string> AppliedFavorites { get; set; }
        private SimpleUser User { get; set; }

        #endregion Private Properties

        #region Constructors

        public AddToFavoritesPopupView()
        {
            BindingContext = this;
            InitializeComponent();
            // The header is inserted at index 0 so it sits above the XAML content; its Save and
            // Cancel commands call the click handlers with null event args.
            MainStackLayout.Children.Insert(0, PopupHelper.GetPopupHeader("Add to Favorites", new Command(() => SaveButton_Clicked(this, null)), new Command(() => CloseButton_Clicked(this, null)), "Save", "Cancel"));
            // Init is async void, so the constructor returns before the categories arrive; the
            // loader stays visible until PreselectCats hides it.
            Init();
        }

        #endregion Constructors

        #region Private Methods

        private async void Init()
        {
            CategorySelectors = new List<FavoritesCategorySelectItem>();
            var catTask = ApiHelper.CurrentAccess.GetFavoritesCategories();
            var userTask = AccountHelper.GetUser();
            // Both requests run at once, and Result is read only after WhenAll, so neither read
            // blocks.
            await Task.WhenAll(catTask, userTask);
            var cats = catTask.Result;
            var user = userTask.Result;
            if (cats != null && user != null)
            {
                FavoritesData = cats;
                User = user;
                foreach (var cat in FavoritesData.FavoritesCategories)
                {
                    // Null entries in the returned list are skipped rather than given a row.
                    if (cat != null)
                    {
                        var viewItem = new FavoritesCategorySelectItem(User)
                        {
                            Favorite = cat
                        };
                        CategorySelectors.Add(viewItem);
                        CategoryListLayout.Children.Add(viewItem);
                    }
                }
                PreselectCats();
            }
            else
            {
                // If either the categories or the user came back null, the popup is removed first
                // and then the alert is shown.
                await PopupHelper.RemoveLastPopup(true);
                await PopupHelper.Alert("Unable to get your categories at this time. Please try again or contact us for assistance.");
            }
        }

        private void PreselectCats()
        {
            // A missing value means the other load has not finished yet, so the later of the two
            // loads does this work. Rows are only switched on here, never off.
            if (FavoritesData != null && Sku != null && AppliedFavorites != null)
            {
                foreach (var c in CategorySelectors)
                {
                    if (AppliedFavorites.Contains(c.Favorite.CatId.ToString()))
                    {
                        c.IsToggled = true;
                    }
                }
                // Hiding is posted to the main thread because this can be reached from the
                // continuation of either async load.
                Device.BeginInvokeOnMainThread(() => Loader.IsVisible = false);
            }
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            await ClosePopup();
        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // Records per-category failures without stopping the loop, so the remaining categories
            // are still tried.
            bool someFailed = false;
            PopupHelper.ShowLoader("Saving...");
            var apiAccess = ApiHelper.CurrentAccess;
            foreach (var i in CategorySelectors)
            {
                var category = i;
                // Toggled and not yet applied means add; untoggled but applied means remove; a row
                // already matching AppliedFavorites makes no call. Calls run one at a time.
                if (category.IsToggled)
                {
                    if (!AppliedFavorites.Contains(category.Favorite.CatId.ToString()))
                    {
                        var result = await apiAccess.AddToFavorites(category.Favorite.CatId, Sku.ItemCode);
                        if (result.IsSuccess)
                        {
                            var catId = category.Favorite.CatId.ToString();
                            AppliedFavorites.Add(catId);
                            LogAddedToFavorites(catId);
                        }
                        else
                        {
                            someFailed = true;
                        }
                    }
                }
                else
                {
                    if (AppliedFavorites.Contains(category.Favorite.CatId.ToString()))
                    {
                        var result = await apiAccess.RemoveFromFavorites(category.Favorite.CatId, Sku.ItemCode);
                        if (result.IsSuccess)
                        {
                            AppliedFavorites.Remove(category.Favorite.CatId.ToString());
                        }
                        else
                        {
                            someFailed = true;
                        }
                    }
                }
            }
            // Non-empty text creates a personal category, not a company one, owned by the current
            // user's name.
            if (!NewCategoryEntry.Text.IsNullOrEmpty())
            {
                var newCat = new FavoriteCategory()
                {
                    CatName = NewCategoryEntry.Text,
                    CompanyCat = false,
                    UserId = User.UserName
                };
                var newResponse = await apiAccess.AddFavoritesCategory(newCat);
                if (newResponse != null && newResponse.IsSuccess)
                {
                    NewCategoryEntry.Text = "";
                    // IDVal is parsed to a long for CatId, while its string form goes into
                    // AppliedFavorites so later Contains checks match.
                    var newId = long.Parse(newResponse.IDVal);
                    var newCategory = new FavoritesCategorySelectItem(User)
                    {
                        Favorite = new FavoriteCategories()
                        {
                            CatId = newId,
                            CatName = newCat.CatName,
                            CompanyCat = false,
                            UserID = newCat.UserId,
                        }
                    };
                    CategorySelectors.Add(newCategory);
                    CategoryListLayout.Children.Add(newCategory);
                    FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Created_New_Favorites_Category, new Dictionary<string, string> {
                        { "PartNumber", Sku.ItemCode }, { "FavoritesCategory", newResponse.IDVal }
                    });

                    // The new category exists now, so a failure here leaves an unticked row and
                    // sets someFailed. That keeps the popup open so the user can tick the row and
                    // save again.
                    var addNewResult = await apiAccess.AddToFavorites(newId, Sku.ItemCode);
                    if (addNewResult != null && addNewResult.IsSuccess)
                    {
                        newCategory.IsToggled = true;
                        AppliedFavorites.Add(newResponse.IDVal);
                        LogAddedToFavorites(newResponse.IDVal);
                    }
                    else
                    {
                        someFailed = true;
                    }
                }
                else
                {
                    // A failed creation shows an alert but does not set someFailed, so the popup
                    // can still close with the success toast.
                    await PopupHelper.Alert("There was an issue adding the new favorite category:\n\n" + newResponse?.ErrorInfo);
                }
            }
            await PopupHelper.HideLoader();
            var message = "";
            // On failure the popup stays open. Because AppliedFavorites already holds each
            // success, a second Save only retries the categories that still differ.
            if (someFailed)
            {
                message = "Some categories failed to save";
            }
            else
            {
                await ClosePopup();
                message = "Favorites saved successfully!";
            }
            MessageHelper.ShortToast(message);
        }

        /// <summary>
        /// Logs one analytics event per category the item was added to.
        /// </summary>
        private void LogAddedToFavorites(string id)
        {
            FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Added_To_Favorites, new Dictionary<string, string> {
                { "PartNumber", Sku.ItemCode }, { "FavoritesCategory", id }
            });
        }

        /// <summary>
        /// Removes the specific dialog when one was assigned, otherwise the topmost popup.
        /// </summary>
        private async Task ClosePopup()
        {
            if (Dialog != null)
            {
                await PopupHelper.RemovePopup(Dialog);
            }
            else
            {
                await PopupHelper.RemoveLastPopup();
            }
        }

        #endregion Private Methods
    }
}
