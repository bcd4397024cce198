/*
 * A Xamarin.Forms view that takes the given screen width and colors its two wishlist titles with
 * the "Primary" style color.
 */
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.NewFeatures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeatureWishListView3 : ContentView
    {
        public NewFeatureWishListView3(double screenWidth)
        {
            WidthRequest = screenWidth;
            InitializeComponent();
            // This must come after InitializeComponent, which creates the XAML-named title
            // elements.
            WishlistTitle.ForegroundColor = StyleHelper.GetDefaultColor("Primary");
            WishlistTitle2.ForegroundColor = StyleHelper.GetDefaultColor("Primary");
        }
    }
}
