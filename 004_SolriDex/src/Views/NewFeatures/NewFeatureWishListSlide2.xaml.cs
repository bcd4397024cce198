/*
 * Builds a view as wide as the given screen width, and colors its wishlist title from the shared
 * style helper.
 */
using Rg.Plugins.Popup.Pages;
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.NewFeatures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeatureWishListView2 : ContentView
    {
        public NewFeatureWishListView2(double screenWidth)
        {
            this.WidthRequest = screenWidth;
            InitializeComponent();
            // This must follow InitializeComponent, which creates the XAML-named WishlistTitle
            // element; earlier it would still be null.
            WishlistTitle.ForegroundColor = StyleHelper.GetDefaultColor("Primary");
        }
    }
}
