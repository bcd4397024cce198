/*
 * Builds a 110-wide card for one SimpleSku showing its image, part number, an optional description
 * in a web view, and a summary price. The constructor builds the layout first and then starts a
 * price fetch that is not awaited, so the card appears before its price is known. The fetched
 * value is written to the card's own Pricing property. A SummaryPricingDisplay bound to that
 * property shows it.
 */
using Xamarin.Forms;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Controls.Interface;

namespace SolriDex.Controls.Products
{
    public class RecentlyViewedSkuView : CardView
    {
        /// <summary>
        /// No change callback; the value reaches the screen only through the summary display's
        /// binding.
        /// </summary>
        public static readonly BindableProperty PricingProperty = BindableProperty.Create("Pricing", typeof(ApiModels.PriceDisplay), typeof(RecentlyViewedSkuView), null);
        public ApiModels.PriceDisplay Pricing
        {
            get { return (ApiModels.PriceDisplay)GetValue(PricingProperty); }
            set { SetValue(PricingProperty, value); }
        }

        /// <summary>
        /// Width and height of the square product image.
        /// </summary>
        double imageSize = 60;
        public RecentlyViewedSkuView(ApiModels.SimpleSku sku)
        {
            Padding = new Thickness(10);
            WidthRequest = 110;
            Margin = new Thickness(5);
            var imagePath = SiteHelper.GetMediumImageUrl(sku.ImageDetails);
            // The binding context is the card itself, so the "Pricing" path resolves to this
            // card's Pricing property.
            var pricingDisplay = new SummaryPricingDisplay()
            {
                BindingContext = this
            };
            pricingDisplay.SetBinding(SummaryPricingDisplay.PricingProperty, nameof(RecentlyViewedSkuView.Pricing));
            var skuLabel = new Label() { Text = sku.PartNo, LineBreakMode = LineBreakMode.WordWrap, FontSize = 14, FontAttributes = FontAttributes.Bold };


            var textLayout = new StackLayout();
            textLayout.Children.Add(skuLabel);
            // The description is AppDesc, or CartDesc when AppDesc is empty; if both are empty, no
            // web view is added.
            if (!sku.AppDesc.IfNullOrEmpty(sku.CartDesc).IsNullOrEmpty())
            {
                // Styles the description as grey Arial with word breaking. The fixed body:after
                // strip is a 30px white gradient along the bottom, fading out text that runs past
                // the 75-high view.
                string descriptionCSS = @"html {font-family:Arial,san-serif;color:#6b6b6b;word-break:break-word;}
                    body:after {
                        content: """";
                        position: fixed;
                        bottom: 0;
                        left: 0;
                        width: 1000%;
                        height: 30px;
                        background: linear-gradient(0deg, rgba(255,255,255,1) 0%, rgba(255,255,255,1) 35%, rgba(255,255,255,0) 100%);
                    }
                ";
                // MaxHeight and HeightRequest both cap the view at 75, and link taps go through
                // the description link handler.
                var descriptionLabel = new Controls.Interface.AutoSizingWebView
                {
                    Source = new HtmlWebViewSource()
                    {
                        Html = WebViewHelper.GetWebiewContent(sku.AppDesc.IfNullOrEmpty(sku.CartDesc), descriptionCSS)
                    },
                    LinkClickOverride = Helpers.LinkHelper.HandleDescriptionLinkClick,
                    Margin = new Thickness(-5),
                    MaxHeight = 75,
                    HeightRequest = 75
                };
                textLayout.Children.Add(descriptionLabel);
            }

            textLayout.Children.Add(pricingDisplay);

            var container = new StackLayout();
            container.Children.Add(new Controls.Interface.LoadingImageView(imagePath, imageSize, imageSize, false));
            container.Children.Add(textLayout);


            Content = container;



            // Started after Content is set, so the price arrives into a finished layout; the
            // constructor returns without waiting.
            FetchPricing(sku.PartNo);
        }
        /// <summary>
        /// Whatever the call returns, including null, is assigned to Pricing and flows to the
        /// summary display through the binding.
        /// </summary>
        async void FetchPricing(string partNo)
        {
            Pricing = await ApiHelper.CurrentAccess.GetPriceForItem(partNo);
        }
    }
}
