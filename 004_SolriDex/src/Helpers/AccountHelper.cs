/*
 * Keeps the app's login state in step with the API user and local storage. IsLoggedIn, Login and
 * Logout each fetch a user or access token through ApiHelper.CurrentAccess, write the logged-in
 * and retail flags with StorageHelper, and then call PersistStorage. Login and Logout can raise
 * the LoggedIn and LoggedOut events and refresh the cart count. The two dialog methods show a
 * LoginView popup and wait for its close task. CredentialsTask is shared state that lets
 * overlapping callers wait on one prompt.
 */
using System.Threading.Tasks;
using SolriDex.Models;
using ApiModels;
using Rg.Plugins.Popup.Pages;
using SolriDex.Views;
using Xamarin;
using ApiModels2.Helpers;
using Xamarin.Forms;

namespace SolriDex.Helpers
{
    public static class AccountHelper
    {
        public delegate void LoggedInOutHandler();
        public static LoggedInOutHandler LoggedIn { get; set; }
        public static LoggedInOutHandler LoggedOut { get; set; }

        /// <summary>
        /// Holds the close task of the credentials prompt that is open now, and is null when no
        /// prompt is open.
        /// </summary>
        static Task<IUserCredentials> CredentialsTask { get; set; }

        public static async Task<bool> IsLoggedIn()
        {
            // A null user is taken to mean there is no session. Logout runs with skipHistory true,
            // which keeps local account info, and the app goes back to the root page.
            var user = await ApiHelper.CurrentAccess.GetUser();
            if (user == null)
            {
                Logout(true);
                await NavigationHelper.PopToRootAsync();
                return false;
            } else
            {
                // An anonymous user counts as logged out, and both flags are saved.
                var isLoggedIn = !user.IsAnonymous;
                StorageHelper.SetIsLoggedIn(isLoggedIn);
                StorageHelper.SetIsRetail(user.IsRetail);
                await StorageHelper.PersistStorage();

                return isLoggedIn;
            }
        }

        public static async Task<LoginResponseTypes> Login(IUserCredentials credentials, bool triggerEvent = true)
        {
            var api = ApiHelper.CurrentAccess;
            var token = api.GetAccessToken(credentials);
            
            // The result stays InvalidUsernameOrPassword unless there is a token and a user and
            // the user is not anonymous.
            var result = LoginResponseTypes.InvalidUsernameOrPassword;

            if (token != null)
            {
                var user = await api.GetUser(token);
                if (user != null)
                {
                    // Old tokens are cleared before anything else, so an anonymous user ends up
                    // with no stored tokens.
                    StorageHelper.ClearAccessTokens(); //nuke access tokens in local db
                    StorageHelper.SetIsLoggedIn(!user.IsAnonymous);
                    StorageHelper.SetIsRetail(user.IsRetail);
                    StorageHelper.SetCustomerCode(user.CustomerCode);
                    App.ChatService?.UpdateUsername(user.FullName);
                    
                    if (!user.IsAnonymous)
                    {
                        SecureStorageHelper.SetUsername(user.UserName);
                        StorageHelper.SetAccessTokens(token); //set new tokens

                        result = LoginResponseTypes.Success;
                        FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Login, user);
                    }
                }
            }

            // Storage is saved and LoggedIn is raised even when the login fails, so handlers must
            // check the stored state.
            await StorageHelper.PersistStorage();

            if (triggerEvent) LoggedIn?.Invoke();

            NavigationHelper.UpdateCartItemCount();
            return result;
        }

        public static async void Logout(bool skipHistory = false, bool triggerEvent = true)
        {
            // The username is logged here, before any stored account info is cleared.
            FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Logout, SecureStorageHelper.GetUsername());

            var api = ApiHelper.CurrentAccess;
            // Tokens fetched with blank credentials replace the stored ones only when the call
            // returns a value.
            var tokens = api.GetAccessToken(new UserCredentials());

            StorageHelper.SetIsLoggedIn(false);
            StorageHelper.SetIsRetail(true);

            if (!skipHistory) StorageHelper.ClearLocalAccountInfo();
            if (tokens != null) StorageHelper.SetAccessTokens(tokens);

            await StorageHelper.PersistStorage();
            App.ChatService?.UpdateUsername(string.Empty);

            // On iOS every tab's stack is popped to its root. Each tab has its own catch, so one
            // failing tab does not stop the rest.
            if(Device.RuntimePlatform == Device.iOS)
            {
                try
                {
                    var tabbedPage = NavigationHelper.GetMainTabbedPage();
                    if (tabbedPage != null)
                        foreach (var child in tabbedPage.Children)
                            try { await child.Navigation.PopToRootAsync(); }
                            catch { }
                }
                catch { }
            }
            
            if (triggerEvent) LoggedOut?.Invoke();
            NavigationHelper.UpdateCartItemCount();
        }

        public static async Task<IUserCredentials> OpenLoginDialogCreds()
        {
            IUserCredentials creds;

            //We're going to ensure to not create multiple alert prompts on the page so we'll need to check if it's completed
            if (CredentialsTask != null && !CredentialsTask.IsCompleted)
            {
                creds = await CredentialsTask;
            }
            else
            {
                var loginView = new LoginView(GetPrefilUserCredentials(), true, true);
                var loginPrompt = loginView.GetInputAlertDialog<IUserCredentials>();

                // The close task is stored before the popup is shown, so a second caller waits on
                // this prompt instead of opening another.
                CredentialsTask = loginPrompt.PageClosedTask;

                loginPrompt.Appearing += (sender, result) =>
                {
                    loginView.OnAppearingAction();
                };

                var e = loginView;
                // The flags are saved before the task completes, so the awaiting caller sees the
                // stored state.
                e.LoginResult += async (viewSender, credentials, result) =>
                {
                    StorageHelper.SetIsLoggedIn(result);
                    if (!result)
                        StorageHelper.SetIsRetail(true);

                    await StorageHelper.PersistStorage();

                    loginPrompt.PageClosedTaskCompletionSource.SetResult(credentials);
                };

                await PopupHelper.AddPopup(loginPrompt, true);
                creds = await CredentialsTask;

                await PopupHelper.RemovePopup(loginPrompt, true);
                // The task is cleared after the popup is removed, so the next call opens a fresh
                // dialog.
                CredentialsTask = null;
            }

            return creds;
        }

        /// <summary>
        /// Unlike OpenLoginDialogCreds, this does not share prompts: every call opens its own popup
        /// and returns the result the view reports.
        /// </summary>
        public static async Task<bool> OpenLoginDialogBool()
        {
            var loginView = new LoginView(GetPrefilUserCredentials(), true, true);
            var loginPrompt = loginView.GetInputAlertDialog<IUserCredentials>();

            var loginSuccess = false;

            loginPrompt.Appearing += (sender, result) =>
            {
                loginView.OnAppearingAction();
            };

            var e = loginView;
            e.LoginResult += (viewSender, credentials, result) =>
            {
                loginPrompt.PageClosedTaskCompletionSource.SetResult(credentials);
                loginSuccess = result;
            };

            await PopupHelper.AddPopup(loginPrompt, true);
            await loginPrompt.PageClosedTask;

            await PopupHelper.RemovePopup(loginPrompt, true);
            return loginSuccess;
        }

        internal async static Task<SimpleUser> GetUser()
        {
            return await ApiHelper.CurrentAccess.GetUser();
        }

        public static IUserCredentials GetPrefilUserCredentials()
        {
            var username = SecureStorageHelper.GetUsername();
            // Returns null when no username is saved. Otherwise only the username is filled in.
            if (username.IsNullOrEmpty())
            {
                return null;
            }

            return new UserCredentials
            {
                Username = username
            };
        }

        public enum LoginResponseTypes
        {
            InvalidUsernameOrPassword,
            UserNotFound,
            Success
        }
    }
}
