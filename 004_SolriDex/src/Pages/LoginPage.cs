/*
 * Hosts a login view, prefilled with stored credentials, and reacts when the view reports the
 * outcome of a login attempt. On success it either swaps itself for the page passed to the
 * constructor or pops back; on failure it stays put. In both cases the outcome is then forwarded
 * to this page's own LoginResult handler. The view's appearing action runs only when the page is
 * first navigated to.
 */
using Xamarin.Forms;
using SolriDex.Helpers;
using ApiModels2.Helpers;
using SolriDex.Controls;
using SolriDex.Views;
using NavigationEventArgs = SolriDex.Controls.NavigationEventArgs;
using NavigationMode = SolriDex.Controls.NavigationMode;

namespace SolriDex.Pages
{
    public class LoginPage : FirebaseContentPage, IPageNavigation
    {
        public LoginPage(Page successPushPage = null) : base()
        {
            Title = "Login";

            ToolbarHelper.Initialize(this, (Device.RuntimePlatform == Device.Android), true);

            Login = new LoginView(AccountHelper.GetPrefilUserCredentials());

            MainStackLayout = new StackLayout()
            {
                Children =
                {
                    Login
                }
            };
            Content = MainStackLayout;

            // Navigation runs before LoginResult is raised. A failed attempt skips navigation but
            // still passes the credentials with false to the handler.
            Login.LoginResult += async (viewSender, credentials, result) =>
            {
                if (result)
                {
                    // A supplied successPushPage takes this page's place instead of being pushed
                    // on top of it; with none, the page is popped.
                    if (successPushPage != null)
                        NavigationHelper.ReplaceCurrentPage(successPushPage, this);
                    else
                        await NavigationHelper.PopAsync();
                }

                LoginResult?.Invoke(this, credentials, result);
            };

        }

        /// <summary>
        /// StackLayout used in the Main ContentPage
        /// </summary>
        StackLayout MainStackLayout { get; set; }

        public delegate void SendResultEventHandler(object source, IUserCredentials result, bool loginSuccess);
        /// <summary>
        /// This is a plain delegate property, not an event: assigning with = discards any earlier
        /// handler, while += combines them.
        /// </summary>
        public SendResultEventHandler LoginResult { get; set; }

        LoginView Login { get; set; }

        public override void OnNavigatedTo(NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            switch (args.NavigationMode)
            {
                // Only New navigation triggers OnAppearingAction; every other mode falls through
                // the switch and does nothing.
                case NavigationMode.New:
                    Login.OnAppearingAction();
                    break;
            }

        }
    }
}
