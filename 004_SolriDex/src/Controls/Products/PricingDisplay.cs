/*
 * Renders a PriceDisplay as a single child view and rebuilds it whenever Pricing changes. Init
 * clears the children and picks one of five views: a single price, price breaks, hidden-price
 * text, a failure message, or a "Pricing..." loading indicator. The Initialized flag separates
 * "not loaded yet" from "ended up null".
 */
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class PricingDisplay : StackLayout
    {
        /// <summary>
        /// The callback reruns Init, so assigning a new Pricing rebuilds the children. Assigning a
        /// value equal to the current one does not invoke it.
        /// </summary>
        public static readonly BindableProperty PricingProperty = BindableProperty.Create("Pricing", typeof(ApiModels.PriceDisplay), typeof(PricingDisplay), null, propertyChanged: (b, o, n) =>
        {
            if (b is PricingDisplay display)
            {
                display.Init();
            }
        });
        bool Initialized { get; set; }
        public ApiModels.PriceDisplay Pricing
        {
            get { return (ApiModels.PriceDisplay)GetValue(PricingProperty); }
            set { SetValue(PricingProperty, value); }
        }
        public PricingDisplay()
        {
            Init();
        }
        /// <summary>
        /// Init is not called here directly; the setter reaches it through the change callback only
        /// when the value differs from the default null.
        /// </summary>
        public PricingDisplay(ApiModels.PriceDisplay pricing)
        {
            Pricing = pricing;
        }
        void Init()
        {
            Children.Clear();
            if (Pricing != null)
            {
                if (Pricing.ShowPrice)
                {
                    // A single price takes precedence; the price-break view is used only when
                    // there is no single price.
                    if (Pricing.SinglePriceDisplay != null)
                    {
                        Children.Add(Helpers.PricingDisplayHelper.GetSinglePriceDisplay(Pricing, 25));
                    }
                    else
                    {
                        Children.Add(Helpers.PricingDisplayHelper.GetPriceBreakDisplay(Pricing));
                    }
                }
                else
                {
                    Children.Add(Helpers.PricingDisplayHelper.GetHidePriceText(Pricing, 25));
                }
            }
            else if (Initialized)
            {
                // Reached when Pricing is null on any Init after the first, such as a loaded value
                // being replaced by null.
                Children.Add(Helpers.PricingDisplayHelper.GetFailedPriceDisplay());
            }
            else
            {
                var color = Helpers.StyleHelper.GetDefaultColor("DarkGray");
                var fakeLoading = new Controls.Interface.LoadingLayout("Pricing...", 15, color, color);
                Children.Add(fakeLoading);
            }
            // Set after the branch, so the very first Init with null pricing shows the loading
            // view rather than the failure view.
            Initialized = true;
        }
    }
}
