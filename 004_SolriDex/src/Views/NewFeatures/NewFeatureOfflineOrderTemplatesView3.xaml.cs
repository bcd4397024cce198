/*
 * A XAML content view that requests the given screen width and colors its WishlistTitle element
 * with the style helper's "Primary" color.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.NewFeatures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeatureOfflineOrderTemplatesView3 : ContentView
    {
        public EventHandler NavigatedOut { get; set; }
        public NewFeatureOfflineOrderTemplatesView3(double screenWidth)
        {
            WidthRequest = screenWidth;
            InitializeComponent();

            // This runs after InitializeComponent, because WishlistTitle is only assigned when the
            // XAML loads.
            this.WishlistTitle.ForegroundColor = Helpers.StyleHelper.GetDefaultColor("Primary");
        }
    }
}
