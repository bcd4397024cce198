/*
 * Creates a content view as wide as the given screen width, then colors its onboarding title with
 * the style helper's default Primary color.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;

namespace SolriDex.Views.NewFeatures
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewFeatureOfflineOrderTemplatesView1 : ContentView
    {
        public NewFeatureOfflineOrderTemplatesView1(double screenWidth)
        {
            this.WidthRequest = screenWidth;
            InitializeComponent();
            // Must come after InitializeComponent, which creates OnboardingTitle from the XAML.
            OnboardingTitle.ForegroundColor = StyleHelper.GetDefaultColor("Primary");
        }
    }
}
