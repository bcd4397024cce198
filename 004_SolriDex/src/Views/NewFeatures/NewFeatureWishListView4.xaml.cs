/*
 * Fits the view to the given screen width and colours its get-started label, then on a single tap
 * of the get-started button raises NavigatedOut and pushes a wish lists page.
 */
using System;
using SolriDex.Helpers;
using SolriDex.Pages.WishLists;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views.NewFeatures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeatureWishListView4 : ContentView
    {
        public EventHandler NavigatedOut { get; set; }
        public NewFeatureWishListView4(double screenWidth)
        {
            WidthRequest = screenWidth;
            InitializeComponent();

            GetStartedLabel.TextColor = StyleHelper.GetDefaultColor("Primary");

            GetStartedButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(
                    async () =>
                    {
                        // Subscribers hear of the exit before the page push begins; with no
                        // handler attached the event is skipped and navigation still happens.
                        NavigatedOut?.Invoke(this, null);
                        await NavigationHelper.PushAsync(new WishListsPage(false));
                    })
            });
        }
    }
}
