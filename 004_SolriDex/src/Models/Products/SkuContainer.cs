/*
 * Bindable view model for one product row. Assigning Sku copies its image, stock,
 * previous-purchase, description and part number into separate one-way bindable properties, and
 * assigning a non-null Pricing rebuilds PricingView through GetPricingView. The constructor that
 * takes a sku sets Sku first and then starts GetPricing, which fetches the price for the part
 * number without being awaited and stores it in Pricing, so the pricing view appears after the
 * other fields. IsLoggedIn is fixed at construction, while Initialized and _PricingView are state
 * shared between the constructor and every later GetPricingView call.
 */
using System.Linq;
using ApiModels;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Models.Products
{
    public class SkuContainer : BindableObject
    {
        /// <summary>
        /// Read only after construction; when false the Sku callback never writes
        /// IsPurchasedVisible, so it keeps its default of false.
        /// </summary>
        readonly bool IsLoggedIn;
        /// <summary>
        /// Lets GetPricingView tell the constructor's setup call apart from later calls: a null
        /// price on the first call keeps the existing view, while a null price afterwards produces
        /// the failed-price display.
        /// </summary>
        bool Initialized = false;

        #region Bindable Properties
        public static readonly BindableProperty PricingProperty = BindableProperty.Create(
                            nameof(Pricing),
                            typeof(PriceDisplay),
                            typeof(Controls.Products.ItemListView),
                            (PriceDisplay)null,
                            BindingMode.OneWay,
                            propertyChanged: (b, o, n) => {
                                var x = b as SkuContainer;
                                if(x != null)
                                {
                                    var p = n as PriceDisplay;

                                    // Only a non-null new PriceDisplay rebuilds the view;
                                    // assigning null to Pricing leaves the last PricingView in
                                    // place.
                                    if (p != null)
                                    {
                                        x.PricingView = x.GetPricingView(p);
                                        
                                    }
                                    
                                }
                                

                            });

        public PriceDisplay Pricing
        {
            get { return (PriceDisplay)GetValue(PricingProperty); }
            set { SetValue(PricingProperty, value); }
        }

        public static readonly BindableProperty SkuProperty = BindableProperty.Create(
                    nameof(Sku),
                    typeof(SimpleSku),
                    typeof(Controls.Products.ItemListView),
                    (SimpleSku)null,
                    BindingMode.OneWay,
                    propertyChanged: (b, o, n) => {
                        var x = b as SkuContainer;
                        if (x != null)
                        {
                            var p = n as SimpleSku;

                            // A null sku leaves every display property with its previous value
                            // rather than clearing it.
                            if (p != null)
                            {
                                x.ImageSource = SiteHelper.GetMediumImageUrl(p.ImageDetails);
                                x.InStockVisible = p.InStock;
                                // Guarded so a logged-out user never gets the previous-purchase
                                // marker, even if the sku reports one.
                                if (x.IsLoggedIn)
                                {
                                    x.IsPurchasedVisible = p.IsPreviousPurchase;
                                    
                                }
                                x.DescriptionText = p.AppDesc.IfNullOrEmpty(p.CartDesc).ScrubHtml();
                                x.ItemCodeText = p.PartNo;
                            }

                        }


                    });

        public SimpleSku Sku
        {
            get { return (SimpleSku)GetValue(SkuProperty); }
            set { SetValue(SkuProperty, value); }
        }
        #endregion Bindable Properties
        /// <summary>
        /// This overload neither sets Sku nor fetches pricing; PricingView stays null until a
        /// non-null Pricing is assigned, because the setup call below fills only the _PricingView
        /// field and not the bindable property.
        /// </summary>
        public SkuContainer(bool isLoggedIn)
        {
            this.IsLoggedIn = isLoggedIn;
            _PricingView = GetPricingView(null); //This works around initial setup where it would default to Login or Contact


        }

        /// <summary>
        /// Sku is assigned before GetPricing so the Sku callback fills the display fields and
        /// GetPricing finds the part number; GetPricing is not awaited, so the constructor returns
        /// before any price arrives.
        /// </summary>
        public SkuContainer(SimpleSku sku, bool isLoggedIn)
            : this(isLoggedIn)
        {
            Sku = sku;
            GetPricing();
        }

        /// <summary>
        /// Does nothing when Sku is null or its PartNo is empty. Being async void, it cannot be
        /// awaited and its exceptions do not reach the caller; a returned price goes through the
        /// Pricing setter and so into the Pricing callback.
        /// </summary>
        public async void GetPricing()
        {

            if (Sku != null && !Sku.PartNo.IsNullOrEmpty())
            {
                Pricing = await ApiHelper.CurrentAccess.GetPriceForItem(Sku.PartNo);
            }
        }

        /// <summary>
        /// Last view built by GetPricingView, which both stores into this field and returns it; the
        /// bindable PricingView is set separately from that return value.
        /// </summary>
        View _PricingView = null;

        /// <summary>
        /// A null disp on the first call returns the current _PricingView (null at setup), a later
        /// null gives the failed-price display, and ShowPrice false gives the hide-price text.
        /// Otherwise the single price is shown unless price breaks exist and the single price is
        /// hidden. For example, ShowPrice true, SinglePriceDisplay null and three price breaks give
        /// the summary price, while ShowPrice true with an empty break list gives the single price.
        /// </summary>
        private View GetPricingView(PriceDisplay disp)
        {
            if (disp != null)
            {
                if (disp.ShowPrice)
                {
                    // A null PriceBreakDisplays counts the same as an empty one, so the summary
                    // view is chosen only when at least one break exists.
                    if ((disp.SinglePriceDisplay != null && disp.SinglePriceDisplay.ShowPrice)
                        || (disp.PriceBreakDisplays == null || disp.PriceBreakDisplays.Count() == 0))
                    {
                        _PricingView = PricingDisplayHelper.GetSinglePriceDisplay(disp);
                    }
                    else
                    {
                        _PricingView = PricingDisplayHelper.GetSummaryPrice(disp);
                    }
                }
                else
                {
                    _PricingView = PricingDisplayHelper.GetHidePriceText(disp);
                }
            }
            else if(Initialized)
            {
                _PricingView = PricingDisplayHelper.GetFailedPriceDisplay();
            }
            // Set after every call, so only the very first call with null gets the setup
            // treatment.
            Initialized = true;
            return _PricingView;
        }

        #region Bindable Properties

        /// <summary>
        /// The display properties below have no change callbacks; they are written only by the Sku
        /// callback and read through bindings.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
                    nameof(ImageSource),
                    typeof(string),
                    typeof(Controls.Products.ItemListView),
                    (string)null,
                    BindingMode.OneWay);

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public static readonly BindableProperty InStockVisibleProperty = BindableProperty.Create(
                    nameof(InStockVisible),
                    typeof(bool),
                    typeof(Controls.Products.ItemListView),
                    false,
                    BindingMode.OneWay);

        public bool InStockVisible
        {
            get { return (bool)GetValue(InStockVisibleProperty); }
            set { SetValue(InStockVisibleProperty, value); }
        }

        public static readonly BindableProperty IsPurchasedVisibleProperty = BindableProperty.Create(
                    nameof(IsPurchasedVisible),
                    typeof(bool),
                    typeof(Controls.Products.ItemListView),
                    false,
                    BindingMode.OneWay);

        public bool IsPurchasedVisible
        {
            get { return (bool)GetValue(IsPurchasedVisibleProperty); }
            set { SetValue(IsPurchasedVisibleProperty, value); }
        }

        public static readonly BindableProperty DescriptionTextProperty = BindableProperty.Create(
                    nameof(DescriptionText),
                    typeof(string),
                    typeof(Controls.Products.ItemListView),
                    (string)null,
                    BindingMode.OneWay);

        public string DescriptionText
        {
            get { return (string)GetValue(DescriptionTextProperty); }
            set { SetValue(DescriptionTextProperty, value); }
        }

        public static readonly BindableProperty ItemCodeTextProperty = BindableProperty.Create(
                    nameof(ItemCodeText),
                    typeof(string),
                    typeof(Controls.Products.ItemListView),
                    (string)null,
                    BindingMode.OneWay);

        public string ItemCodeText
        {
            get { return (string)GetValue(ItemCodeTextProperty); }
            set { SetValue(ItemCodeTextProperty, value); }
        }


        /// <summary>
        /// Written only from the Pricing callback, with the view that GetPricingView returns.
        /// </summary>
        public static readonly BindableProperty PricingViewProperty = BindableProperty.Create(
                    nameof(PricingView),
                    typeof(View),
                    typeof(Controls.Products.ItemListView),
                    (View)null,
                    BindingMode.OneWay);

        public View PricingView
        {
            get { return (View)GetValue(PricingViewProperty); }
            set { SetValue(PricingViewProperty, value); }
        }


        #endregion
    }
}
