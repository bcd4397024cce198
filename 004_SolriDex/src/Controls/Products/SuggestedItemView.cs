/*
 * Builds a compact suggested-item row from a SimpleSku: a small image, the item number and a
 * summary price, with an optional one-unit divider underneath. Tapping the row first removes a
 * popup, the one in Popup if set or otherwise through RemoveLastPopup, and then pushes the SKU
 * detail page marked as added from suggested items. The price is fetched asynchronously from the
 * constructor, so the pricing display shows its loading state until the call returns.
 */
using ApiModels;
using System;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Pages.Products;
using Xamarin.Forms;
using FFImageLoading.Forms;
using CustomAlertDialogs;
using Rg.Plugins.Popup.Pages;

namespace SolriDex.Controls.Products
{
    public class SuggestedItemView : Grid
    {
        /// <summary>
        /// Set by the owner when the row sits in a known dialog; when null, a tap falls back to
        /// RemoveLastPopup.
        /// </summary>
        public AlertDialogBase Popup { get; set; }
        private SummaryPricingDisplay PricingDisplay { get; set; }

        public SuggestedItemView(SimpleSku sku, bool showDivider = true)
        {
            Padding = new Thickness(0);
            // The negative horizontal margin widens the row 15 units past its container on each
            // side.
            Margin = new Thickness(-15, 0);

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    if (Popup != null)
                    {
                        await PopupHelper.RemovePopup(Popup, true);
                    }
                    else
                    {
                        await PopupHelper.RemoveLastPopup(true);
                    }

                    // Awaiting the removal first means the detail page is pushed only after the
                    // popup close call has completed.
                    await NavigationHelper.PushAsync(new SkuDetailPage(sku, true, AddedFromLocations.SuggestedItems));
                })
            });

            SetColumnDefinitions();
            SetRowDefinitions();

            var image = new CachedImage
            {
                Source = SiteHelper.GetSmallImageUrl(sku.ImageDetails),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Children.Add(image, 0, 0);

            Children.Add(new Label
            {
                Text = "Item #: " + sku.PartNo,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 12,
                VerticalOptions = LayoutOptions.End
            }, 1, 0);
            
            PricingDisplay = new SummaryPricingDisplay();
            Children.Add(PricingDisplay, 1, 1);

            var angle = new CachedImage
            {
                Source = "angleDown.png",
                HeightRequest = 25,
                Rotation = -90,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0)
            };

            Children.Add(angle, 2, 0);

            // The image and arrow span both content rows so they center beside the item number and
            // price.
            SetRowSpan(image, 2);
            SetRowSpan(angle, 2);

            // When false, the 1-unit third row stays empty.
            if (showDivider)
            {
                var divider = new HorizontalRow();
                Children.Add(divider, 0, 2);
                SetColumnSpan(divider, 3);
            }

            // Not awaited, so the constructor returns at once and the price is assigned when the
            // request finishes.
            GetPricing(sku);
        }

        async void GetPricing(SimpleSku sku)
        {
            PriceDisplay pricing = await ApiHelper.CurrentAccess.GetPriceForItem(sku.PartNo);
            // Assigning Pricing triggers the display's rebuild; a null result shows its failure
            // text because its first Init has already run.
            PricingDisplay.Pricing = pricing;
        }

        void SetColumnDefinitions()
        {
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                new ColumnDefinition { Width = 25 }
            };
        }

        void SetRowDefinitions()
        {
            // Two 25-unit rows hold the text and price, and the third row is 1 unit tall for the
            // divider.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = 25 },
                new RowDefinition { Height = 25 },
                new RowDefinition { Height = 1 }
            };
        }

    }
}
