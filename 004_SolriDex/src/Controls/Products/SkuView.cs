/*
 * Builds one product list row: a 100-unit image on the left spanning both rows, a middle stack
 * with description, item code and a horizontal strip of price and badges, and a faded arrow on the
 * right. The constructor creates every child once, and the Sku and Pricing bindable properties
 * then push new values into those children from their change handlers rather than through
 * bindings. The isLoggedIn flag fixed at construction decides whether the Purchased badge exists
 * at all, and both the constructor and the Sku handler branch on it. Changing the row's binding
 * context resets the pricing child's Initialized flag.
 */
using ApiModels;
using FFImageLoading.Forms;
using System;
using System.Linq;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.Products;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class SkuView : Grid
    {
        private string BaseUrl { get; set; }
        public SimpleSku Sku
        {
            get { return (SimpleSku)GetValue(SkuProperty); }
            set { SetValue(SkuProperty, value); }
        }
        public PriceDisplay Pricing
        {
            get { return (PriceDisplay)GetValue(PricingProperty); }
            set { SetValue(PricingProperty, value); }
        }

        private Xamarin.Forms.Label DescriptionLabel { get; set; }
        private Xamarin.Forms.Label ItemCodeLabel { get; set; }
        /// <summary>
        /// Receives the value from PricingProperty's handler; setting its own Pricing rebuilds its
        /// content.
        /// </summary>
        private SummaryPricingDisplay PricingDisplay { get; set; }
        private Badge InStockBadge { get; set; }
        /// <summary>
        /// Stays null when the view is built logged out, which is why each use of it is guarded by
        /// IsLoggedIn.
        /// </summary>
        private Badge IsPurchasedBadge { get; set; }
        private AddToCartButton AddToCart { get; set; }
        private LoadingImageView ImageLoader { get; set; }
        /// <summary>
        /// Set once in the constructor and read again by the Sku change handler.
        /// </summary>
        private bool IsLoggedIn { get; set; }

        public static readonly BindableProperty SkuProperty = BindableProperty.Create("Sku",
            typeof(SimpleSku),
            typeof(SkuView),
            null,
            propertyChanged: (b, o, n) =>
            {
                var self = b as SkuView;
                if (self != null)
                {
                    // Setting Sku to null fails this pattern, so the row keeps the previous SKU's
                    // image and text.
                    if (n is SimpleSku sku)
                    {
                        self.ImageLoader.Source = SiteHelper.GetMediumImageUrl(sku.ImageDetails);
                        // The In Stock badge follows the SKU's InStock flag on every change.
                        self.InStockBadge.IsVisible = sku.InStock;

                        if (self.IsLoggedIn)
                        {
                            // Guarded because the badge is created only when logged in; touching
                            // it otherwise would dereference null.
                            self.IsPurchasedBadge.IsVisible = sku.IsPreviousPurchase;
                        }

                        // AppDesc is passed with CartDesc through IfNullOrEmpty, and the result
                        // through ScrubHtml, before it is shown.
                        self.DescriptionLabel.Text = sku.AppDesc.IfNullOrEmpty(sku.CartDesc).ScrubHtml();
                        // Only the last span changes, so the bold "Item # " prefix built in the
                        // constructor stays and the part number follows it.
                        self.ItemCodeLabel.FormattedText.Spans.Last().Text = sku.PartNo;
                    }
                }
            });

        public static readonly BindableProperty PricingProperty = BindableProperty.Create("Pricing",
            typeof(PriceDisplay),
            typeof(SkuView),
            null,
            propertyChanged: (b, o, n) =>
            {
                var self = b as SkuView;
                if (self != null)
                {
                    // A null Pricing is not forwarded, so the child keeps its previous pricing
                    // content.
                    if (n is PriceDisplay pricing)
                    {
                        self.PricingDisplay.Pricing = pricing;
                    }
                }
            });

        public SkuView(bool isLoggedIn, Xamarin.Forms.Style skuDescStyle = null, Xamarin.Forms.Style skuCodeStyle = null)
        {
            IsLoggedIn = isLoggedIn;
            Style = StyleHelper.GetStyle("SkuGrid");

            // The fixed 100-unit first column matches the 100x100 image, the 25-unit last column
            // holds the arrow, and the star column takes the rest.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = 100 },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = 25 }
            };

            // The details stack sits in the star row while the image and arrow span both rows, so
            // the 40-unit second row reserves height below the details.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = 40 }
            };

            InStockBadge = new Badge(null, Badge.ImagePosition.Left)
            {
                Text = "In Stock",
                BindingContext = Sku,
                BackgroundColor = StyleHelper.GetDefaultColor("MediumGray"),
                TextColor = Color.DarkGray,
                VerticalOptions = LayoutOptions.Center,
                HasShadow = false
            };

            if (IsLoggedIn)
            {
                IsPurchasedBadge = new Badge(null, Badge.ImagePosition.Left)
                {
                    Text = "Purchased",
                    BackgroundColor = StyleHelper.GetDefaultColor("TextSuccess"),
                    BindingContext = Sku,
                    VerticalOptions = LayoutOptions.Center,
                    Opacity = .5,
                    HasShadow = false
                };
            }


            ImageLoader = new LoadingImageView
            {
                ImgWidth = 100,
                ImgHeight = 100
            };
            Children.Add(ImageLoader, 0, 0);
            SetRowSpan(ImageLoader, 2);

            DescriptionLabel = new Xamarin.Forms.Label
            {
                BindingContext = Sku,
                Style = skuDescStyle ?? StyleHelper.GetStyle("SkuDescLabel")
            };
            // Long descriptions are cut at the end instead of wrapping.
            DescriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;

            ItemCodeLabel = new Xamarin.Forms.Label
            {
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Item # ", FontAttributes = FontAttributes.Bold },
                        new Span(),
                    }
                },
                FontSize = 10
            };


            // Its binding context is set to this row explicitly; its content comes from Pricing,
            // pushed in by PricingProperty's handler.
            PricingDisplay = new SummaryPricingDisplay { BindingContext = this };

            //StackLayout for price and In Stock Badge info
            var badges = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    PricingDisplay,
                    InStockBadge
                }
            };

            //some implementations might not require login access, in which case dont add IsPrevPurchase badge
            if (isLoggedIn)
            {
                // Added only here because the badge object is created only when logged in.
                badges.Children.Add(IsPurchasedBadge);
            }

            var detailStack = new StackLayout
            {
                Children =
                {
                    DescriptionLabel,
                    ItemCodeLabel,
                    badges
                }
            };

            Children.Add(detailStack, 1, 0);
            // Marked headless so Xamarin.Forms layout compression can drop the stack's own native
            // renderer.
            CompressedLayout.SetIsHeadless(detailStack, true);

            // angle arrow on right hand side
            var angle = new Image
            {
                Source = "angleDown.png",
                Rotation = -90,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 25,
                Opacity = .3
            };

            Children.Add(angle, 2, 0);
            // Spanning both rows centers the arrow against the full row height.
            SetRowSpan(angle, 2);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // With Initialized false, the next Init of the pricing display that finds no pricing
            // shows the loading text rather than the failure text.
            PricingDisplay.Initialized = false;
        }

    }
}
