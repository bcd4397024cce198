/*
 * Shows a wish-list item's price as currency text, a red "No Price" label or a loading indicator.
 * It rebuilds its content whenever Container is set to a different object. The container's
 * Initialized flag decides between the last two: the first render of an unpriced item shows
 * loading, and later renders show no price.
 */
using Xamarin.Forms;
using SolriDex.Models.WishLists;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;

namespace SolriDex.Controls.WishLists
{
    public class WishListPricingDisplay : ContentView
    {
        public bool Initialized { get; set; }

        public static readonly BindableProperty ContainerProperty = BindableProperty.Create(
          nameof(Container),
          typeof(WishListItemContainer),
          typeof(WishListPricingDisplay),
          propertyChanged: (b, o, n) =>
          {
              if (b is WishListPricingDisplay displayView)
              {
                  displayView.Init();
              }
          }
        );

        public WishListItemContainer Container
        {
            get => (WishListItemContainer)GetValue(ContainerProperty);
            set => SetValue(ContainerProperty, value);
        }

        public WishListPricingDisplay()
        {
            // Container is still null here, so this call only clears Content.
            Init();
        }

        private void Init()
        {
            Content = null;

            if (Container is object)
            {
                if (Container.IsPriceAvailable && Container.Price is object)
                {
                    // The price is computed for the item's quantity and formatted with the current
                    // culture's currency format.
                    Content = new Label
                    {
                        Text = PricingDisplayHelper.GetWishListItemAccuratePrice(Container.Price, Container.Item.Qty).ToString("C")
                    };
                }
                else if (Container.Initialized || Container.Item.IsCustom)
                {
                   Content = new Label
                   {
                       Text = "No Price",
                       TextColor = StyleHelper.GetDefaultColor("TextDanger")
                   };
                    
                }
                else
                {
                    Color gray = StyleHelper.GetDefaultColor("DarkGray");
                    LoadingLayout loadingLayout = new LoadingLayout("Pricing...", 15, gray, gray);
                    Content = loadingLayout;
                }

                // Set after every render, so a later rebuild that still has no price shows "No
                // Price" instead of loading.
                Container.Initialized = true;
            }
        }
    }
}
