/*
 * Content view that takes the caller's screen width as its requested width, loads its compiled
 * XAML, then colors the WishlistTitle element.
 */
using SolriDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.NewFeatures
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewFeatureOfflineOrderTemplatesView2 : ContentView
	{
		public NewFeatureOfflineOrderTemplatesView2(double screenWidth)
		{
			this.WidthRequest = screenWidth;
			InitializeComponent();
			// Runs after InitializeComponent, which creates WishlistTitle from the XAML.
			this.WishlistTitle.ForegroundColor = StyleHelper.GetDefaultColor("Primary");
		}
	}
}
