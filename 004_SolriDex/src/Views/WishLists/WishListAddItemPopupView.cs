/*
 * Shows a popup that searches items by keyword or part number and reports the chosen SKU through
 * ItemSelected. A search starts from the entry's Completed event or the Go button. A single result
 * is reported at once. Several results fill a list, where tapping a row or using the row's add
 * control reports that SKU. The boolean in the event args is true for a tap or a single result and
 * false for the row's add control. The popup never closes itself, so handling the selection is
 * left to the subscriber.
 */
using Acr.UserDialogs;
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Views.Popup;
using Xamarin.Forms;

namespace SolriDex.Views.WishLists
{
    public class WishListAddItemPopupView : PopupViewBase
    {
        /// <summary>
        /// This is invoked with the null-conditional operator, so with no subscriber a selection
        /// does nothing.
        /// </summary>
        public EventHandler<ItemSelectedEventArgs> ItemSelected { get; set; }
        ValidationBorderedEntry PartNumberEntry { get; set; }
        Grid ItemGrid { get; set; }
        LoadingLayout Loader { get; set; }
        ListView ItemListView { get; set; }

        public WishListAddItemPopupView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = StyleHelper.GetDefaultColor("White");

            ItemGrid = new Grid()
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                }
            };
            PartNumberEntry = new ValidationBorderedEntry() { Placeholder = "Keyword/Part Number", HorizontalOptions = LayoutOptions.FillAndExpand, SelectOnFocus = true };
            PartNumberEntry.Completed += (sender, e) => Search();
            // The inline loader starts hidden and nothing here shows it, because searches use
            // PopupHelper.ShowLoader instead.
            Loader = new LoadingLayout() { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(20), IsVisible = false };
            ItemListView = new ListView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = DataTemplateHelper.GetAddWishListItemTemplate(HandleAdd),
                Opacity = 0
            };
            ItemListView.ItemSelected += ItemListView_ItemSelected;
            CustomButton goButton = new CustomButton() { Style = StyleHelper.GetStyle("ButtonTertiary"), Text = "Go", HorizontalOptions = LayoutOptions.End, CustomCornerRadius = RadiusType.None };
            goButton.Clicked += (sender, e) => Search();
            Content = new StackLayout()
            {
                Children =
                {
                    PopupHelper.GetPopupHeader("Add Item", null, new Command(OnCanceled), "Save", "Cancel"),
                    new Label { Text = "Part Number", FontAttributes = FontAttributes.Bold, Margin = new Thickness(10, 0, 0, 0)},
                    new StackLayout { Padding = new Thickness(10, 5), Orientation = StackOrientation.Horizontal, Children = { PartNumberEntry, goButton } },
                    new HorizontalRow(),
                    Loader,
                    ItemListView,
                    new StackLayout
                    {
                        Padding = new Thickness(20, 15),
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        Style = StyleHelper.GetStyle("BackgroundInfo"),
                        Children =
                        {
                            new Label
                            {
                                Text = "You can add items via part number or keyword.",
                                VerticalOptions = LayoutOptions.End,
                                TextColor = StyleHelper.GetDefaultColor("TextInfo"),
                                HorizontalTextAlignment = TextAlignment.Center
                            }
                        }
                    }
                }
            };
        }

        void ItemListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView lv &&
                e.SelectedItem is SimpleSku sku)
            {
                // Clearing the selection allows the same row to be tapped again. The resulting
                // null selection fails the type test.
                lv.SelectedItem = null;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(sku, true));
            }
        }

        void HandleAdd(SimpleSku sku)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(sku, false));
        }

        #region Actions

        public override void OnAppearingAction()
        {
            // The entry gets focus when the popup appears, so the user can type at once.
            PartNumberEntry.Focus();
        }

        #endregion

        async void Search()
        {
            // An empty entry fails this check, and then no search or loader runs.
            if (ValidationHelper.CheckRequiredInput(PartNumberEntry))
            {
                PopupHelper.ShowLoader("Searching...");
                // HideList is not awaited, so the fade-out runs alongside the API call.
                HideList();
                IEnumerable<SimpleSku> items = await Helpers.ApiHelper.CurrentAccess.WishListItemSearch(PartNumberEntry.Text);
                await PopupHelper.HideLoader();
                // Count() enumerates the results, and it is called up to twice here.
                if (items != null && items.Count() > 0)
                {
                    // With exactly one result the list is skipped and the event fires with true.
                    // For example, three results fill and show the list instead.
                    if (items.Count() == 1)
                        ItemSelected?.Invoke(this, new ItemSelectedEventArgs(items.First(), true));
                    else
                    {
                        ItemListView.ItemsSource = items;
                        ShowList();
                    }
                }
                else
                    MessageHelper.ShortToast("No Items Found", ToastPosition.Top);
            }
        }

        /// <summary>
        /// ShowList and HideList are fire-and-forget 250 ms opacity fades. Callers do not wait for
        /// them.
        /// </summary>
        async void ShowList()
        {
            await ItemListView.FadeTo(1, 250);
        }

        async void HideList()
        {
            await ItemListView.FadeTo(0, 250);
        }
    }
}
