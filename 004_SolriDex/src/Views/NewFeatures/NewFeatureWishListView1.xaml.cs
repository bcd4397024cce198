/*
 * Builds a content view as wide as the given screen width and tints its wish-list title with the
 * default color stored under "Primary".
 */
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.NewFeatures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeatureWishListView1 : ContentView
    {
        public NewFeatureWishListView1(double screenWidth)
        {
            this.WidthRequest = screenWidth;
            InitializeComponent();
            // This must follow InitializeComponent, because the XAML-named WishlistTitle field is
            // null until that call assigns it.
            WishlistTitle.ForegroundColor = StyleHelper.GetDefaultColor("Primary");
        }
    }
}
