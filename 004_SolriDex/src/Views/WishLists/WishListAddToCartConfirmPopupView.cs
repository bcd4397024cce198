/*
 * Confirmation popup shown when only some Wish List items can go into the cart. It lists every
 * item in a three-column grid and marks the ones that cannot be added. The constructor stores both
 * item sets and builds the header, a loading indicator, the empty grid and an explanatory footer.
 * The grid is filled only when the popup appears: OnAppearingAction calls FillItemGrid, which then
 * hides the loader. The header's Add button raises AddToCart with null event data, and the
 * subscriber decides which items to add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models.WishLists;
using SolriDex.Pages.WishLists;
using Xamarin.Forms;

namespace SolriDex.Views.WishLists
{
    public class WishListAddToCartConfirmPopupView : Popup.PopupViewBase
    {
        /// <summary>
        /// Raised with a null EventArgs when the user confirms adding the addable subset.
        /// </summary>
        public EventHandler AddToCart { get; set; }

        Grid ItemGrid { get; set; }

        IEnumerable<WishListItemContainer> AddableItems { get; set; }
        IEnumerable<WishListItemContainer> NonAddableItems { get; set; }
        LoadingLayout Loader { get; set; }

        public WishListAddToCartConfirmPopupView(IEnumerable<WishListItemContainer> addableItems, IEnumerable<WishListItemContainer> nonAddableItems)
        {
            AddableItems = addableItems;
            NonAddableItems = nonAddableItems;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = StyleHelper.GetDefaultColor("White");
            // The star widths split the space 3:5:1 between part number, description and quantity.
            // With a width of 90 units, for example, that gives 30, 50 and 10.
            ItemGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };
            Loader = new LoadingLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20)
            };

            // The header button shows the addable count over the total. For example, 3 addable and
            // 2 non-addable items give "Add 3/5".
            int total = addableItems.Count() + nonAddableItems.Count();

            StackLayout layout = new StackLayout();

            layout.Children.Add(PopupHelper.GetPopupHeader("Can't Add All", new Command(() => AddToCart?.Invoke(this, null)),
                new Command(() => OnCanceled()), $"Add {addableItems.Count()}/{total}", "Cancel"));
            layout.Children.Add(Loader);
            layout.Children.Add(new CustomScrollView()
            {
                Content = ItemGrid,
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            layout.Children.Add(new StackLayout()
            {
                Padding = new Thickness(20, 15),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Style = StyleHelper.GetStyle("BackgroundInfo"),
                Children =
                {
                    new Label()
                    {
                        Text = "Some items on this Wish List are unpriced, and cannot be added to your cart.",
                        VerticalOptions = LayoutOptions.End,
                        TextColor = StyleHelper.GetDefaultColor("TextInfo")
                    },
                    new Label()
                    {
                        Text = "To request pricing for these items, click 'Request a Quote' from the menu.",
                        VerticalOptions = LayoutOptions.End,
                        TextColor = StyleHelper.GetDefaultColor("TextInfo")
                    }
                }
            });

            Content = layout;
        }

        /// <summary>
        /// Row 0 holds the column titles and row 1 holds a divider. AddRowDefinitions then supplies
        /// the star row and the 1-unit row for these two.
        /// </summary>
        void FillItemGrid()
        {
            ItemGrid.Children.Add(new Label() { Text = "Part Number", FontAttributes = FontAttributes.Bold });
            ItemGrid.Children.Add(new Label() { Text = "Description", FontAttributes = FontAttributes.Bold }, 1, 0);
            ItemGrid.Children.Add(new Label() { Text = "Qty", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center }, 2, 0);

            AddHR(1);
            AddRowDefinitions();

            int row = 2;

            // Non-addable items are listed first. The returned index is the next free row, so the
            // addable items continue right after them.
            row = AddItemsToGrid(NonAddableItems, row);
            AddItemsToGrid(AddableItems, row);

            Loader.IsVisible = false;
        }
        /// <summary>
        /// Each item takes two grid rows, one for its content and one for the divider below it,
        /// plus two matching row definitions. Starting at row 2 with two items, the content goes in
        /// rows 2 and 4, the dividers in rows 3 and 5, and 6 is returned.
        /// </summary>
        int AddItemsToGrid(IEnumerable<WishListItemContainer> items, int row)
        {
            foreach (var c in items)
            {
                // The addable test is recomputed per item from the item itself, not from the list
                // it came in. An item counts as addable only if it is not custom and has a
                // non-null price whose value is above zero. Addable items are drawn in black and
                // all others in red.
                bool addable = !c.Item.IsCustom && c.Price != null && c.GetPrice() > 0;

                ItemGrid.Children.Add(new Label()
                {
                    FontSize = 11,
                    Text = c.Item.PartNo,
                    TextColor = addable ? Color.Black : Color.Red,
                    LineBreakMode = LineBreakMode.WordWrap
                }, 0, row);
                ItemGrid.Children.Add(new Label()
                {
                    FontSize = 11,
                    Text = c.Item.IsCustom ? c.Item.Note : c.Item.Description,
                    TextColor = addable ? Color.Black : Color.Red,
                    LineBreakMode = LineBreakMode.WordWrap
                }, 1, row);
                ItemGrid.Children.Add(new Label()
                {
                    FontSize = 11,
                    Text = c.Item.Qty + "",
                    TextColor = addable ? Color.Black : Color.Red,
                    HorizontalOptions = LayoutOptions.Center
                }, 2, row++);

                AddHR(row++);
                AddRowDefinitions();
            }
            return row;
        }

        /// <summary>
        /// The divider spans all three columns of the given row.
        /// </summary>
        void AddHR(int row)
        {
            var hr = new HorizontalRow();
            ItemGrid.Children.Add(hr, 0, row);
            Grid.SetColumnSpan(hr, 3);
        }
        void AddRowDefinitions()
        {
            // The star row takes the item content and the 1-unit row matches the divider height.
            // AddHR and AddItemsToGrid rely on this pairing.
            ItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
        }
        public override void OnAppearingAction()
        {
            FillItemGrid();
        }
    }
}
