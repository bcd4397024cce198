using System.Linq;
using System.Text.RegularExpressions;
using ApiModels;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>
    /// The session and account jobs (J01–J13): logging in and out, registering, resetting a
    /// password, the customer code, sales-rep accounts, the profile and the preferences, on the
    /// users of store.json (casey and sam are used only here, as the tests change them).
    /// </summary>
    [Collection("phone")]
    public class AccountTests
    {
        readonly Store store;

        public AccountTests(Store store)
        {
            this.store = store;
        }

        /// <summary>Starts the app, closes the what's-new popup and opens a menu entry.</summary>
        static string Menu(Phone.Phone phone, string entry)
        {
            if (phone.App == null)
            {
                phone.Start();
                phone.Do("back");
            }
            return phone.Do("tap " + Store.N(phone.Do("menu"), entry));
        }

        static string Tap(Phone.Phone phone, string screen, string text) => phone.Do("tap " + Store.N(screen, text));

        /// <summary>Types into the entry whose line holds the text (or which follows a label line).</summary>
        static string Type(Phone.Phone phone, string screen, string field, string text)
        {
            var label = Regex.Match(screen, "(?m)^" + Regex.Escape(field) + @"\n\[(\d+)\]");
            return phone.Do("type " + (label.Success ? label.Groups[1].Value : Store.N(screen, field)) + " " + text);
        }

        static string LogIn(Phone.Phone phone, string user, string password)
        {
            var screen = Menu(phone, "| Login");
            Type(phone, screen, "Username", user);
            Type(phone, screen, "\"Password\"", password);
            return Tap(phone, screen, "Sign In");
        }

        string Pin(string email) => Regex.Matches(store.Get("/outbox?to=" + email), @"is (\d{5})\.").Last().Groups[1].Value;

        /// <summary>Starts a registration for the email; the screen asks for the PIN.</summary>
        static string Register(Phone.Phone phone, string first, string last, string email)
        {
            var screen = Tap(phone, Menu(phone, "| Login"), "Create One");
            Type(phone, screen, "First", first);
            Type(phone, screen, "Last", last);
            Type(phone, screen, "example@domain.com", email);
            return Tap(phone, screen, "Register");
        }

        /// <summary>J01: the checked-in config is the themed, non-master one, so the start goes straight
        /// to the built-in address and Preferences has no site address to change.</summary>
        [Fact]
        public void StartsOnTheBuiltInStoreAddress()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Menu(phone, "| Preferences");
                Assert.Contains("== Preferences (SettingsPage)", screen);
                Assert.DoesNotContain("Site Address", screen);
                Assert.Equal("store.api.example", phone.Run(() => StorageHelper.GetApiAddress()));
            }
        }

        /// <summary>J02: a wrong password is refused, the right one logs in with the user's customer code.</summary>
        [Fact]
        public void LogsInWithUserNameAndPassword()
        {
            using (var phone = store.NewPhone())
            {
                var screen = LogIn(phone, "buyer", "buyer12");
                Assert.Contains("toast: Failed to log in", phone.Log);
                Assert.Contains("(LoginPage)", screen);

                Type(phone, screen, "\"Password\"", "buyer123");
                screen = Tap(phone, screen, "Sign In");
                Assert.Contains("(HomePage)", screen);
                Assert.DoesNotContain("You are currently logged out", screen);
                Assert.Contains("| Logout", phone.Do("menu"));
                Assert.Equal("ACME01", phone.Run(() => StorageHelper.GetCustomerCode()));
            }
        }

        /// <summary>J03: after a password login the fingerprint is offered; a failed scan leaves the
        /// user logged out, a good one logs in with the saved credentials.</summary>
        [Fact]
        public void LogsInWithAFingerprint()
        {
            using (var phone = store.NewPhone())
            {
                LogIn(phone, "retail", "retail123");
                Menu(phone, "| Logout");

                var screen = Menu(phone, "| Login");
                Assert.Contains("## popup: AndroidFingerprintPopupView", screen);
                screen = phone.Do("finger fail");
                Assert.Contains("(LoginPage)", screen);
                Assert.False(phone.Run(() => StorageHelper.GetIsLoggedIn()));

                phone.Do("back");
                Menu(phone, "| Login");
                screen = phone.Do("finger ok");
                Assert.Contains("(HomePage)", screen);
                Assert.Contains("| Logout", phone.Do("menu"));
                Assert.Contains(phone.Log, l => l.StartsWith("analytics: Login") && l.Contains("\"UserName\":\"retail\""));
            }
        }

        /// <summary>Without an enrolled fingerprint only the user name is kept, and login asks for the password.</summary>
        [Fact]
        public void WithoutAFingerprintOnlyTheUserNameIsKept()
        {
            using (var phone = store.NewPhone())
            {
                phone.LocalAuthType = LocalAuthHelper.LocalAuthType.None;
                LogIn(phone, "retail", "retail123");
                Assert.False(phone.Run(() => SecureStorageHelper.HasPassword()));

                Menu(phone, "| Logout");
                var screen = Menu(phone, "| Login");
                Assert.DoesNotContain("Fingerprint", screen);
                Assert.Contains("entry \"Username/Email Address\": retail", screen);
            }
        }

        /// <summary>J04: an expired access token is refreshed unseen; once the refresh token has
        /// expired too, one login popup (shared by the calls waiting) signs in again.</summary>
        [Fact]
        public void SignsInAgainWhenTheSessionHasExpired()
        {
            using (var phone = store.NewPhone())
            {
                LogIn(phone, "buyer", "buyer123");
                Menu(phone, "| My Account");
                store.Post("/tokens/expire");
                var screen = Tap(phone, phone.Do("show"), "My Profile");
                Assert.Contains("jamie.lee@acme.example", screen);
                Assert.DoesNotContain("popup", screen);

                phone.Do("back");
                store.Post("/tokens/expire?refresh=true");
                phone.Run(() =>
                {
                    _ = ApiHelper.CurrentAccess.GetUser();
                    _ = ApiHelper.CurrentAccess.GetMyAccountInfo();
                });
                screen = phone.Do("tap " + Store.N(phone.Do("show"), "[image closeIcon2.png]"));
                Assert.Single(Regex.Matches(screen, "## popup: LoginView"));

                Type(phone, screen, "\"Password\"", "buyer123");
                screen = Tap(phone, screen, "Sign In");
                Assert.DoesNotContain("popup", screen);
                Assert.True(phone.Run(() => StorageHelper.GetIsLoggedIn()));
                Assert.Contains("jamie.lee@acme.example", Tap(phone, screen, "My Profile"));
            }
        }

        /// <summary>J05: My Account's Log Out leaves an anonymous session.</summary>
        [Fact]
        public void LogsOut()
        {
            using (var phone = store.NewPhone())
            {
                LogIn(phone, "rep", "rep123");
                var screen = Tap(phone, Menu(phone, "| My Account"), "Log Out");
                Assert.Contains("(HomePage)", screen);
                Assert.Contains("You are currently logged out", screen);
                Assert.Contains("| Login", phone.Do("menu"));
                Assert.False(phone.Run(() => StorageHelper.GetIsLoggedIn()));
            }
        }

        /// <summary>J06: a bad email is caught, a taken one offers a password reset, a new one gets a
        /// PIN by mail.</summary>
        [Fact]
        public void RequestsANewAccount()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Register(phone, "Ana", "Ruiz", "ana.ruiz@mail");
                Assert.Contains("toast: Valid email address is required", phone.Log);

                Type(phone, screen, "example@domain.com", "jamie.lee@acme.example");
                screen = Tap(phone, screen, "Register");
                Assert.Contains("The email you entered already exists", screen);
                Assert.Contains("(ForgotPasswordPage)", phone.Do("answer Forgot Password"));

                screen = Register(phone, "Ana", "Ruiz", "ana.ruiz@mail.example");
                Assert.Contains("(CreateAccountRecievedPage)", screen);
                Assert.Contains("ana.ruiz@mail.example\n", screen);
                Assert.Contains("orders@solri.example", screen);
                Assert.Matches(@"^\d{5}$", Pin("ana.ruiz@mail.example"));
            }
        }

        /// <summary>J07: an empty or wrong PIN is refused, the mail is sent again, and Change Email
        /// cancels the registration and goes back to the form.</summary>
        [Fact]
        public void ChecksResendsAndCancelsTheRegistrationPin()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Register(phone, "Lee", "Park", "lee.park@mail.example");
                Tap(phone, screen, "Check PIN");
                Assert.Contains("toast: PIN Required", phone.Log);
                var wrong = Pin("lee.park@mail.example") == "11111" ? "22222" : "11111";
                Type(phone, screen, "*****", wrong);
                Assert.Contains("The PIN is not correct.", Tap(phone, screen, "Check PIN"));
                phone.Do("answer Close");

                Tap(phone, screen, "Resend Email");
                Assert.Contains("toast: Email re-sent", phone.Log);
                Assert.Equal(2, Regex.Matches(store.Get("/outbox?to=lee.park@mail.example"), "Your registration PIN").Count);

                var pin = Pin("lee.park@mail.example");
                screen = Tap(phone, screen, "Change Email");
                Assert.Contains("(CreateAccountPage)", screen);
                Assert.Contains("entry \"First\": Lee", screen);
                Assert.Contains("entry \"Last\": Park", screen);

                screen = Tap(phone, screen, "Already have a code?");
                Type(phone, screen, "*****", pin);
                Assert.Contains("not found or was cancelled", Tap(phone, screen, "Check PIN"));
            }
        }

        /// <summary>J08: the PIN opens the registration steps; each step checks its fields, and Finish
        /// creates the account and logs it in.</summary>
        [Fact]
        public void CompletesTheRegistrationSteps()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Register(phone, "Noor", "Haddad", "noor.haddad@mail.example");
                Type(phone, screen, "*****", Pin("noor.haddad@mail.example"));
                screen = Tap(phone, screen, "Check PIN");
                Assert.Contains("Name: Noor Haddad", screen);
                Type(phone, screen, "Requested Username", "noorh");
                Type(phone, screen, "Password", "noor2026");
                Type(phone, screen, "Confirm Password", "noor2062");
                Type(phone, screen, "Company Name", "Haddad Tile");
                screen = Tap(phone, screen, "Continue");
                Assert.Contains("toast: Passwords do not match", phone.Log);
                Type(phone, screen, "Confirm Password", "noor2026");

                screen = Tap(phone, screen, "Continue");
                Assert.Contains("entry \"\": Noor Haddad", screen);
                Type(phone, screen, "Address Line 1", "42 Elm St");
                Type(phone, screen, "City", "Boise");
                phone.Do("pick " + Store.N(screen, "(Alaska") + " Idaho");
                Type(phone, screen, "ZIP code", "83702");
                Type(phone, screen, "Phone", "208-555-0400");
                screen = Tap(phone, screen, "Continue");

                phone.Do("pick " + Store.N(screen, "(Search engine") + " A friend");
                phone.Do("pick " + Store.N(screen, "(Contractor") + " Homeowner");
                screen = Tap(phone, screen, "Continue");
                Tap(phone, screen, "button: Finish");
                Assert.Contains("toast: You must accept the Terms and Conditions.", phone.Log);
                Tap(phone, screen, "Accept terms");
                screen = Tap(phone, screen, "button: Finish");

                Assert.Contains("(UserSetupSuccessPage)", screen);
                Assert.Contains("Your account has been created!", screen);
                Assert.Contains("Welcome, Noor. Your user name is noorh.", store.Get("/outbox?to=noor.haddad@mail.example"));
                screen = Menu(phone, "| My Account");
                Assert.Contains("noor.haddad@mail.example (WEB)", screen);
            }
        }

        /// <summary>J09: an unknown email and a wrong PIN are refused; the right PIN lets sam set a new
        /// password, and only the new one logs in.</summary>
        [Fact]
        public void ResetsAForgottenPassword()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Tap(phone, Menu(phone, "| Login"), "Forgot Password?");
                Type(phone, screen, "Email Address", "sam@boltelectric.example");
                Assert.Contains("No account was found for that email address.", Tap(phone, screen, "Reset Password"));
                phone.Do("answer Close");

                Type(phone, screen, "Email Address", "sam.ortiz@boltelectric.example");
                screen = Tap(phone, screen, "Reset Password");
                var pin = Pin("sam.ortiz@boltelectric.example");
                Type(phone, screen, "*****", pin == "11111" ? "22222" : "11111");
                Assert.Contains("The PIN is not correct.", Tap(phone, screen, "Check PIN"));
                phone.Do("answer Close");
                Type(phone, screen, "*****", pin);
                screen = Tap(phone, screen, "Check PIN");

                Type(phone, screen, "Enter new password", "ortiz77");
                Type(phone, screen, "Confirm password", "ortiz77");
                Assert.Contains("Password reset successful!", Tap(phone, screen, "Reset Password"));
                screen = phone.Do("answer Close");
                Assert.Contains("(LoginPage)", screen);

                Type(phone, screen, "Username", "sam");
                Type(phone, screen, "\"Password\"", "sam123");
                screen = Tap(phone, screen, "Sign In");
                Assert.Contains("toast: Failed to log in", phone.Log);
                Type(phone, screen, "\"Password\"", "ortiz77");
                Assert.Contains("(HomePage)", Tap(phone, screen, "Sign In"));
            }
        }

        /// <summary>J10: casey acts for her second customer code and back.</summary>
        [Fact]
        public void SwitchesTheActiveCustomerCode()
        {
            using (var phone = store.NewPhone())
            {
                LogIn(phone, "casey", "casey123");
                var screen = Menu(phone, "| My Account");
                Assert.Contains("casey.nguyen@acme.example (ACME01)", screen);

                screen = phone.Do("pick " + Store.N(screen, "picker") + " ACME03 - Acme Supply Yard");
                Assert.Contains("toast: Updated Account to 'ACME03 - Acme Supply Yard'", phone.Log);
                Assert.Contains("casey.nguyen@acme.example (ACME03)\nAcme Supply Yard", screen);
                Assert.Equal("ACME03", phone.Run(() => StorageHelper.GetCustomerCode()));

                screen = phone.Do("pick " + Store.N(screen, "picker") + " ACME01 - Acme Builders");
                Assert.Contains("(ACME01)\nAcme Builders", screen);
            }
        }

        /// <summary>J11: the rep acts for one of his customers, then returns to his default customer.</summary>
        [Fact]
        public void ActsForACustomerAsSalesRep()
        {
            using (var phone = store.NewPhone())
            {
                LogIn(phone, "rep", "rep123");
                var screen = Tap(phone, Menu(phone, "| My Account"), "Salesrep Accounts");
                Assert.Contains("SR07", screen);
                Assert.Contains("button: Return to Default Customer (disabled)", screen);
                Assert.Contains("CASA03 | Casa Plumbing", screen);

                screen = Tap(phone, screen, "BOLT02");
                Assert.Contains("toast: You are now operating under customer (BOLT02) Bolt Electric", phone.Log);
                Assert.Contains("chris.vega@solri.example (BOLT02)\nBolt Electric", screen);

                screen = Tap(phone, Tap(phone, screen, "Salesrep Accounts"), "Return to Default Customer");
                Assert.Contains("toast: You are now operating under customer (HOUSE) Default", phone.Log);
                Assert.Contains("chris.vega@solri.example (HOUSE)", screen);
            }
        }

        /// <summary>J12: casey edits her profile; an email of another account is refused.</summary>
        [Fact]
        public void EditsMyProfile()
        {
            using (var phone = store.NewPhone())
            {
                LogIn(phone, "casey", "casey123");
                var screen = Tap(phone, Menu(phone, "| My Account"), "My Profile");
                Assert.Contains("entry \"\": casey.nguyen@acme.example", screen);
                Assert.Contains("Default Ship Type\n[6] picker \"\": UPS Ground", screen);

                Type(phone, screen, "Email Address", "jamie.lee@acme.example");
                Assert.Contains("That email address is used by another account.", Tap(phone, screen, "Save Changes"));
                phone.Do("answer Close");

                Type(phone, screen, "Email Address", "casey.nguyen@acme.example");
                Type(phone, screen, "First Name", "Cassie");
                phone.Do("pick " + Store.N(screen, "(UPS Ground") + " Customer pickup");
                screen = Tap(phone, screen, "Save Changes");
                Assert.Contains("toast: Profile saved.", phone.Log);
                Assert.Contains("\nCassie Nguyen\ncasey\n", screen);

                phone.Do("back");
                screen = Tap(phone, phone.Do("show"), "My Profile");
                Assert.Contains("entry \"\": Cassie", screen);
                Assert.Contains("picker \"\": Customer pickup", screen);
            }
        }

        /// <summary>J13: turning off the checkout password needs a login (declining it turns the switch
        /// back on), not again within five minutes; Clear Synced Data empties the synced tables.</summary>
        [Fact]
        public void KeepsPreferencesAndClearsSyncedData()
        {
            using (var phone = store.NewPhone())
            {
                LogIn(phone, "retail", "retail123");
                var screen = Menu(phone, "| Preferences");
                var toggle = "toggle " + Store.N(screen, "switch: off");
                phone.Do(toggle);
                Assert.True(phone.Run(() => StorageHelper.GetAppPreferences().RequirePasswordOnCheckout));

                screen = phone.Do(toggle);
                Assert.Contains("## popup: LoginView", screen);
                phone.Do("tap " + Store.N(screen, "[image closeIcon2.png]"));
                screen = phone.Do("tap " + Store.N(phone.Do("show"), "Close"));
                Assert.Contains("switch: on", screen);

                phone.Do(toggle);
                screen = phone.Do("finger ok");
                Assert.Contains("switch: off", screen);
                Assert.False(phone.Run(() => StorageHelper.GetAppPreferences().RequirePasswordOnCheckout));
                phone.Do(toggle);
                Assert.DoesNotContain("popup", phone.Do(toggle));

                phone.Run(() => new OrderTemplateStorageHelper().Insert(new OrderTemplateHeader { UID = 7, Name = "Weekly" }));
                phone.Do("tap " + Store.N(phone.Do("show"), "Menu"));
                phone.Do("answer Clear Synced Data");
                phone.Do("answer Yes");
                Assert.Contains("toast: Cleared Data!", phone.Log);
                Assert.Empty(phone.Run(() => new OrderTemplateStorageHelper().GetAll().ToList()));
            }
        }
    }
}
