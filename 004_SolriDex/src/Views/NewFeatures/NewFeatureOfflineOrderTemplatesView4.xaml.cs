/*
 * A slide-width panel whose get-started element, tapped once, raises NavigatedOut and then pushes
 * the order templates overview page; label and title colors come from the style's primary color.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;
using Rg.Plugins.Popup.Extensions;

namespace SolriDex.Views.NewFeatures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeatureOfflineOrderTemplatesView4 : ContentView
    {
        /// <summary>
        /// Raised with null event arguments just before the page push, so subscribers act before
        /// navigation begins.
        /// </summary>
        public EventHandler NavigatedOut { get; set; }

        public NewFeatureOfflineOrderTemplatesView4(double screenWidth)
        {
            WidthRequest = screenWidth;
            InitializeComponent();
            GetStartedLabel.TextColor = StyleHelper.GetDefaultColor("Primary");
            WishlistTitle.ForegroundColor = StyleHelper.GetDefaultColor("Primary");
            GetStartedButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    // Null-conditional, so tapping works with no subscriber.
                    NavigatedOut?.Invoke(this, null);
                    await NavigationHelper.PushAsync(new Pages.MyAccount.OrderTemplatesOverviewPage());

                })
            });
        }
    }
}
