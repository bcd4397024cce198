/*
 * Wraps an order template item so a page can bind an editable quantity, seeded from the item's
 * default order quantity.
 */
using ApiModels;
using Xamarin.Forms;

namespace SolriDex.Pages.MyAccount
{
    public class OrderTemplateDetailContainer : BindableObject
    {
        public OrderTemplateDetailContainer(OrderTemplateItemDetail item)
        {
            Item = item;
            // Item must be non-null, since dereferencing a null item throws here.
            SelectedQuantity = item.DefaultOrderQty;
        }

        public OrderTemplateItemDetail Item { get; set; }

        public int SelectedQuantity
        {
            get { return (int)GetValue(SelectedQuantityProperty); }
            set { SetValue(SelectedQuantityProperty, value); }
        }

        /// <summary>
        /// TwoWay default mode lets bindings without an explicit mode push user edits back into
        /// SelectedQuantity.
        /// </summary>
        public static readonly BindableProperty SelectedQuantityProperty =
                BindableProperty.Create(nameof(SelectedQuantity), typeof(int), typeof(OrderTemplateDetailContainer), 0,BindingMode.TwoWay);
    }
}
