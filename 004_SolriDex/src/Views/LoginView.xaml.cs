/*
 * Xamarin.Forms login view that takes a username and password, or stored credentials after a
 * biometric check, and sends them to AccountHelper.Login. The login button and the password
 * field's Completed event both build credentials and pass them to HandleLogin, which races the
 * login against a ten-second timer. The host receives results through the LoginResult delegate:
 * null credentials and false on close or cancel, and the used credentials and true on success.
 * Failures and timeouts only show a toast. The constructor never starts the biometric prompt; it
 * runs only when the host calls OnAppearingAction.
 */
using System;
using System.Threading.Tasks;

using ApiModels;
using ApiModels2.Helpers;

using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentView
    {
        public delegate void SendResultEventHandler(object source, IUserCredentials result, bool loginSuccess);
        /// <summary>
        /// A delegate-typed property rather than an event, so assigning it replaces any earlier
        /// handler. Each call uses ?., so nothing happens while it is unset.
        /// </summary>
        public SendResultEventHandler LoginResult { get; set; }
        /// <summary>
        /// Set only by the constructor and read only by OnAppearingAction to allow or skip the
        /// biometric prompt.
        /// </summary>
        private bool AllowBioCheck { get; set; }

        public LoginView(IUserCredentials credentials = null, bool showClose = false, bool allowBioCheck = true)
        {
            AllowBioCheck = allowBioCheck;
            InitializeComponent();

            CloseLabel.IsVisible = showClose;
            CloseLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(()=>
                {
                    // Closing reports failure with null credentials, the same result
                    // CancelButton_Clicked sends.
                    LoginResult?.Invoke(this, null, false);
                })
            });


            Settings settings = StorageHelper.GetSiteSettings();
            // A missing settings object or an empty company name falls back to plain "Sign in".
            if (settings != null && !settings.CompanyName.IsNullOrEmpty())
            {
                SignInLabel.Text = $"Sign in to {settings.CompanyName}";
            }
            else
            {
                SignInLabel.Text = "Sign in";
            }

            // Only the username is prefilled; the password field is always left for the user.
            if (credentials != null)
            {
                Username.Text = credentials.Username;
            }

            // Pressing return in the password field submits exactly like tapping the login button.
            Password.Completed += Password_Completed;

            LoginButton.Clicked += LoginButtonAction;

            CreateAccountLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    await NavigationHelper.PushAsync(new CreateAccountPage());
                })
            });

            ForgotPasswordLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    await NavigationHelper.PushAsync(new ForgotPasswordPage());
                })
            });

            Username.Focus();
        }

        private void Password_Completed(object sender, EventArgs e)
        {
            LoginButtonAction(this, null);
        }

        public void OnAppearingAction()
        {
            // All three conditions must hold for the prompt. Otherwise focus goes to the password
            // if a username is already present, else to the username.
            if(AllowBioCheck && SecureStorageHelper.HasCredentials() && LocalAuthHelper.IsLocalAuthAvailable())
            {
                LocalAuthHelper.Authenticate(() =>
                {
                    // HandleLogin reads and focuses controls, so the stored credentials are
                    // handled on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IUserCredentials creds = SecureStorageHelper.GetCredentials();
                        HandleLogin(creds);
                        FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Used_Biometrics);
                    });
                }, null, () =>
                {
                    LocalAuthHelper.Cancel();
                    FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Canceled_Biometrics);
                });
            }
            else
            {
                if (!Username.Text.IsNullOrEmpty())
                {
                    Password.Focus();
                }
                else
                {
                    Username.Focus();
                }
            }
        }

        private void LoginButtonAction(object sender, EventArgs e)
        {
            // HandleLogin hides this loader on every outcome. The biometric path never shows it,
            // yet HideLoader still runs there.
            PopupHelper.ShowLoader("Loading...");

            UserCredentials credentials = new UserCredentials()
            {
                Password = Password.Text,
                Username = Username.Text
            };

            HandleLogin(credentials);
        }

        /// <summary>
        /// Whichever finishes first, the login or the 10000 ms delay, picks the branch. A login
        /// returning after 3 s takes the result branch; one still pending at 10 s takes the timeout
        /// branch, and its later result is never read.
        /// </summary>
        private async void HandleLogin(IUserCredentials userCreds)
        {
            int timeoutDelay = 10000;
            Task<AccountHelper.LoginResponseTypes> loginTask = AccountHelper.Login(userCreds);
            if(await Task.WhenAny(loginTask, Task.Delay(timeoutDelay)) == loginTask)
            {
                await PopupHelper.HideLoader();

                AccountHelper.LoginResponseTypes response = await loginTask;
                if(response == AccountHelper.LoginResponseTypes.Success)
                {
                    StorageHelper.SetRememberMe(RememberMe.IsToggled);

                    // Full credentials are stored only when local auth exists, because the
                    // biometric path in OnAppearingAction reads them back. Otherwise only the
                    // username is kept.
                    if (LocalAuthHelper.IsLocalAuthAvailable())
                    {
                        SecureStorageHelper.SetCredentials(userCreds);
                    }
                    else
                    {
                        SecureStorageHelper.SetUsername(userCreds.Username);
                    }

                    // The host is notified before storage is persisted.
                    LoginResult?.Invoke(this, userCreds, true);
                    await StorageHelper.PersistStorage();
                }
                else
                {
                    string message = "Failed to log in";
                    // Only UserNotFound gets its own text; every other non-Success value shows the
                    // generic message.
                    if(response == AccountHelper.LoginResponseTypes.UserNotFound)
                        message = "User not found";

                    MessageHelper.ShortToast(message);

                    if (!Password.IsFocused)
                    {
                        Password.Focus();
                    }
                }
            }
            else
            {
                await PopupHelper.HideLoader();
                MessageHelper.ShortToast("Something went wrong, please try again.", Acr.UserDialogs.ToastPosition.Top);
                // 10000 / 1000 gives "10 seconds" in the logged message.
                FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Login_Failed, $"Login task took longer than {timeoutDelay / 1000} seconds to return.");

                try
                {
                    // Disposing a task that has not completed throws InvalidOperationException,
                    // which is caught and logged. Dispose does not cancel the login.
                    loginTask.Dispose();
                }
                catch (Exception e)
                {
                    e.Log(nameof(LoginView), nameof(HandleLogin), "Login Task disposal threw exception");
                }
            }
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            LoginResult?.Invoke(this, null, false);
        }
    }
}
