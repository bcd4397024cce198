/*
 * Wraps a wish list item for binding. Quantity and note are mirrored into bindable properties
 * whose change callbacks write back into the item, while price, price availability, selection and
 * initialization flags sit alongside. The constructor seeds the mirrors from the item, and
 * GetPrice combines the current price display with the item's quantity.
 */
using ApiModels;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Models.WishLists
{
    public class WishListItemContainer : BindableObject
    {
        public WishListItemContainer(WishListItem item, bool isPriced = false, bool isCustom = false) 
        {
            // Item is assigned first because the change callbacks for BindableNote and BindableQty
            // write into it.
            Item = item;
            // isCustom can only mark the item custom, never clear a custom item read from storage.
            Item.IsCustom |= isCustom;
            BindableNote = Item.Note;
            // BindableQty defaults to 1, so an item quantity of 1 raises no change callback and
            // Item.Qty stays as it was.
            BindableQty = Item.Qty;
            IsPriceAvailable = isPriced;
            Selected = false;
        }

        /// <summary>
        /// Uses the item's stored quantity, which follows BindableQty through its callback; Price
        /// is passed to the helper even when no price has been set yet.
        /// </summary>
        public double GetPrice()
        {
            return PricingDisplayHelper.GetWishListItemAccuratePrice(Price, Item.Qty);
        }

        public static readonly BindableProperty ItemProperty = BindableProperty.Create("Item", typeof(WishListItem), typeof(WishListItemContainer), null, BindingMode.OneWay);
        public WishListItem Item
        {
            get { return (WishListItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// On change, copies the new quantity into Item.Qty.
        /// </summary>
        public static readonly BindableProperty BindableQtyProperty = BindableProperty.Create("BindableQty", typeof(int), typeof(WishListItemContainer), 1, BindingMode.OneWay, null, (b, o, n) => { var instance = b as WishListItemContainer; if (instance != null) { instance.Item.Qty = (int)n; } });
        public int BindableQty
        {
            get { return (int)GetValue(BindableQtyProperty); }
            set { SetValue(BindableQtyProperty, value); }
        }

        /// <summary>
        /// On change, copies the new note into Item.Note.
        /// </summary>
        public static readonly BindableProperty BindableNoteProperty = BindableProperty.Create("BindableNote", typeof(string), typeof(WishListItemContainer), "", BindingMode.OneWay, null, (b, o, n) => { var instance = b as WishListItemContainer; if (instance != null) { instance.Item.Note = (string)n; } });
        public string BindableNote
        {
            get { return (string)GetValue(BindableNoteProperty); }
            set { SetValue(BindableNoteProperty, value); }
        }

        public static readonly BindableProperty PriceProperty = BindableProperty.Create("Price", typeof(PriceDisplay), typeof(WishListItemContainer), null, BindingMode.OneWay);
        public PriceDisplay Price
        {
            get { return (PriceDisplay)GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        /// <summary>
        /// Set from the constructor's isPriced argument.
        /// </summary>
        public static readonly BindableProperty IsPriceAvailableProperty = BindableProperty.Create("IsPriceAvailable", typeof(bool), typeof(WishListItemContainer), false, BindingMode.OneWay);
        public bool IsPriceAvailable
        {
            get { return (bool)GetValue(IsPriceAvailableProperty); }
            set { SetValue(IsPriceAvailableProperty, value); }
        }

        public static readonly BindableProperty SelectedProperty = BindableProperty.Create("Selected", typeof(bool), typeof(WishListItemContainer), false, BindingMode.OneWay);
        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public static readonly BindableProperty InitializedProperty = BindableProperty.Create("Initialized", typeof(bool), typeof(WishListItemContainer), false, BindingMode.OneWay);
        public bool Initialized
        {
            get { return (bool)GetValue(InitializedProperty); }
            set { SetValue(InitializedProperty, value); }
        }
    }
}
