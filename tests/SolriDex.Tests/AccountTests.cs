/*
 * Drives the app through a simulated phone, one fresh phone per test built from the shared Store.
 * Each step sends a text command (tap, type, pick, toggle, answer, show, menu, finger) through Do
 * and gets back the screen as text; the helpers look up an element's number in that text, mostly
 * via Store.N. Assertions read the screen text, the toasts in phone.Log, the mail outbox kept by
 * the store, and values read inside the app with phone.Run. Restart replaces the phone with one on
 * the same data directory, so only what the app stored survives it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ApiModels;
using SolriDex.Helpers;
using SolriDex.Helpers.Storage;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>
    /// The session and account jobs on the users of store.json; casey and sam are used
    /// only here, as the tests change them.
    /// </summary>
    [Collection("phone")]
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// Shared across the collection and injected by xUnit, so server-side changes made here,
        /// such as new accounts, changed passwords or expired tokens, are seen by later tests.
        /// </summary>
        readonly Store store;
        /// <summary>
        /// Not readonly because Restart swaps in a new phone, which Dispose must then close instead
        /// of the old one.
        /// </summary>
        Phone.Phone phone;

        public AccountTests(Store store)
        {
            this.store = store;
            // The phone is created but not started; App stays null until the first Menu call or
            // Restart starts it.
            phone = store.NewPhone();
        }

        /// <summary>
        /// xUnit builds a new instance for every test and disposes it afterwards, so each test
        /// closes whichever phone it ended with.
        /// </summary>
        public void Dispose() => phone.Dispose();

        string Do(string command) => phone.Do(command);

        /// <summary>Opens a menu entry, the first time after starting and closing the what's-new popup.</summary>
        string Menu(string entry)
        {
            // Only the first call starts the app, and back then dismisses the what's-new popup
            // that opens on start; every later call goes straight to the menu.
            if (phone.App == null)
            {
                phone.Start();
                Do("back");
            }
            // The menu listing is read first so Store.N can find the entry's number in it; the
            // returned text is the screen the entry opened.
            return Do("tap " + Store.N(Do("menu"), entry));
        }

        string Tap(string screen, string text) => Do("tap " + Store.N(screen, text));

        /// <summary>Types into the entry under a label line, else the entry whose line holds the text.</summary>
        string Type(string screen, string field, string text)
        {
            // A line exactly equal to the field, followed by a line starting with a bracketed
            // number, is a label over its entry: for "Username\n[3] entry ..." the entry is 3.
            // Passing a quoted name such as "\"Password\"" fails this match and falls back to
            // Store.N, which then finds the entry's own line, shown as entry "Password".
            var label = Regex.Match(screen, "(?m)^" + Regex.Escape(field) + @"\n\[(\d+)\]");
            return Do("type " + (label.Success ? label.Groups[1].Value : Store.N(screen, field)) + " " + text);
        }

        string Pick(string screen, string line, string text) => Do("pick " + Store.N(screen, line) + " " + text);

        /// <summary>
        /// Returns the screen after Sign In, which is still the login page when the password is
        /// refused, so callers can retype on it and use the same element numbers.
        /// </summary>
        string LogIn(string user, string password)
        {
            var screen = Menu("| Login");
            Type(screen, "Username", user);
            Type(screen, "\"Password\"", password);
            return Tap(screen, "Sign In");
        }

        /// <summary>
        /// Each mailed PIN appears as "is" plus five digits and a full stop; Last takes the newest
        /// mail, so after a resend it is the PIN just sent, and with no such mail Last throws.
        /// </summary>
        string Pin(string email) => Regex.Matches(store.Get("/outbox?to=" + email), @"is (\d{5})\.").Last().Groups[1].Value;

        /// <summary>
        /// Gives a five-digit PIN that is certain to differ from the real one: 11111, or 22222 when
        /// the real PIN is 11111.
        /// </summary>
        static string Wrong(string pin) => pin == "11111" ? "22222" : "11111";

        string Register(string first, string last, string email)
        {
            var screen = Tap(Menu("| Login"), "Create One");
            Type(screen, "First", first);
            Type(screen, "Last", last);
            // The email entry has no label line, so it is found by its placeholder text instead.
            Type(screen, "example@domain.com", email);
            return Tap(screen, "Register");
        }

        /// <summary>The checked-in config is the non-master one: no site address to ask for or change.</summary>
        [Fact]
        public void StartsOnTheBuiltInStoreAddress()
        {
            var screen = Menu("| Preferences");
            Assert.Contains("(SettingsPage)", screen);
            Assert.DoesNotContain("Site Address", screen);
            // phone.Run evaluates the call inside the running app and hands back its value.
            Assert.Equal("store.api.example", phone.Run(() => StorageHelper.GetApiAddress()));
        }

        /// <summary>A wrong password is refused, the right one logs in with the user's customer code.</summary>
        [Fact]
        public void LogsInWithUserNameAndPassword()
        {
            // The password is wrong on purpose; the refusal only shows as a toast, so it is
            // checked in the log and not on the screen.
            var screen = LogIn("buyer", "buyer12");
            Assert.Contains("toast: Failed to log in", phone.Log);
            Type(screen, "\"Password\"", "buyer123");
            screen = Tap(screen, "Sign In");
            Assert.Contains("(HomePage)", screen);
            Assert.Contains("| Logout", Do("menu"));
            Assert.Equal("ACME01", phone.Run(() => StorageHelper.GetCustomerCode()));
        }

        /// <summary>The session outlives a restart of the app only with Remember Me on.</summary>
        [Fact]
        public void KeepsTheSessionOnlyWithRememberMe()
        {
            // Remember Me starts on, so this first login survives the restart; the switch reading
            // "switch: on" is then turned off before logging in again.
            LogIn("retail", "retail123");
            Assert.Contains("| Logout", Restart());
            Menu("| Logout");
            var screen = Menu("| Login");
            Do("toggle " + Store.N(screen, "switch: on"));
            // Only the password is retyped because the login page keeps the username filled in
            // after a logout.
            Type(screen, "\"Password\"", "retail123");
            Tap(screen, "Sign In");
            Assert.Contains("| Login", Restart());
        }

        string Restart()
        {
            phone.Dispose();
            // DataDir is read from the disposed phone so the new one reuses the same app data.
            phone = new Phone.Phone(phone.DataDir);
            // Set before Start so no enrolled fingerprint can offer a fingerprint login when the
            // app starts.
            phone.LocalAuthType = LocalAuthHelper.LocalAuthType.None;
            phone.Start();
            // The menu listing is captured right after the start, then back is sent as Menu does
            // after its own start.
            var menu = Do("menu");
            Do("back");
            return menu;
        }

        /// <summary>The fingerprint is offered once a password login has saved the credentials,
        /// which needs an enrolled fingerprint; a failed scan leaves the user logged out.</summary>
        [Fact]
        public void LogsInWithAFingerprint()
        {
            // With no fingerprint enrolled, a password login saves no credentials, which the
            // HasPassword check confirms.
            phone.LocalAuthType = LocalAuthHelper.LocalAuthType.None;
            LogIn("retail", "retail123");
            Assert.False(phone.Run(() => SecureStorageHelper.HasPassword()));
            Menu("| Logout");
            // Enrolling a fingerprint alone is not enough: the next login page still offers none,
            // only a filled-in username, until a password login saves the credentials.
            phone.LocalAuthType = LocalAuthHelper.LocalAuthType.TouchId;
            var screen = Menu("| Login");
            Assert.DoesNotContain("Fingerprint", screen);
            Assert.Contains("entry \"Username/Email Address\": retail", screen);

            Type(screen, "\"Password\"", "retail123");
            Tap(screen, "Sign In");
            Menu("| Logout");
            Assert.Contains("## popup: AndroidFingerprintPopupView", Menu("| Login"));
            // A failed scan leaves the login page open and the stored session logged out.
            Assert.Contains("(LoginPage)", Do("finger fail"));
            Assert.False(phone.Run(() => StorageHelper.GetIsLoggedIn()));

            // back closes the page left by the failed scan so Login can be opened again, this time
            // with a successful scan.
            Do("back");
            Menu("| Login");
            Assert.Contains("(HomePage)", Do("finger ok"));
            Assert.Contains("| Logout", Do("menu"));
        }

        /// <summary>An expired access token is refreshed unseen; once the refresh token has
        /// expired too, one login popup, shared by the calls waiting, signs in again.</summary>
        [Fact]
        public void SignsInAgainWhenTheSessionHasExpired()
        {
            LogIn("buyer", "buyer123");
            Menu("| My Account");
            // Only the access token is expired here, so My Profile must still load with no popup,
            // the refresh happening unseen.
            store.Post("/tokens/expire");
            var screen = Tap(Do("show"), "My Profile");
            Assert.Contains("jamie.lee@acme.example", screen);
            Assert.DoesNotContain("popup", screen);

            Do("back");
            store.Post("/tokens/expire?refresh=true");
            // Both calls are started and not awaited, so they are pending together when the
            // expired refresh token forces a new sign-in.
            phone.Run(() =>
            {
                _ = ApiHelper.CurrentAccess.GetUser();
                _ = ApiHelper.CurrentAccess.GetMyAccountInfo();
            });
            screen = Tap(Do("show"), "[image closeIcon2.png]");
            // Exactly one login popup must appear for the two waiting calls, not one per call.
            Assert.Single(Regex.Matches(screen, "## popup: LoginView"));
            // The username is left as filled in; only the password is typed before signing in.
            Type(screen, "\"Password\"", "buyer123");
            screen = Tap(screen, "Sign In");
            Assert.DoesNotContain("popup", screen);
            Assert.True(phone.Run(() => StorageHelper.GetIsLoggedIn()));
            Assert.Contains("jamie.lee@acme.example", Tap(screen, "My Profile"));
        }

        /// <summary>A guest opening My Account logs in first; its Log Out leaves an anonymous session.</summary>
        [Fact]
        public void LogsOut()
        {
            // A guest opening My Account gets the login form on that page, so the fields are
            // filled there without going through Login.
            var screen = Menu("| My Account");
            Type(screen, "Username", "rep");
            Type(screen, "\"Password\"", "rep123");
            screen = Tap(screen, "Sign In");
            Assert.Contains("chris.vega@solri.example (HOUSE)", screen);
            screen = Tap(screen, "Log Out");
            Assert.Contains("You are currently logged out", screen);
            Assert.Contains("| Login", Do("menu"));
        }

        /// <summary>A bad email is caught, a taken one offers a password reset, a new one gets a PIN.</summary>
        [Fact]
        public void RequestsANewAccount()
        {
            // This address has no dot after the at sign and is refused with a toast, leaving the
            // form open for the next try.
            var screen = Register("Ana", "Ruiz", "ana.ruiz@mail");
            Assert.Contains("toast: Valid email address is required", phone.Log);
            Type(screen, "example@domain.com", "jamie.lee@acme.example");
            Assert.Contains("The email you entered already exists", Tap(screen, "Register"));
            // A taken address opens a dialog whose Forgot Password answer leads to the password
            // reset page.
            Assert.Contains("(ForgotPasswordPage)", Do("answer Forgot Password"));

            screen = Register("Ana", "Ruiz", "ana.ruiz@mail.example");
            Assert.Contains("ana.ruiz@mail.example\n", screen);
            Assert.Contains("orders@solri.example", screen);
            Assert.Matches(@"^\d{5}$", Pin("ana.ruiz@mail.example"));
        }

        /// <summary>An empty or wrong PIN is refused, the mail is sent again, and Change Email
        /// cancels the registration and goes back to the form.</summary>
        [Fact]
        public void ChecksResendsAndCancelsTheRegistrationPin()
        {
            var screen = Register("Lee", "Park", "lee.park@mail.example");
            // Tapped with the PIN entry still empty, which gives only a toast.
            Tap(screen, "Check PIN");
            Assert.Contains("toast: PIN Required", phone.Log);
            // The PIN entry shows its placeholder of five asterisks, which is how it is found.
            Type(screen, "*****", Wrong(Pin("lee.park@mail.example")));
            Assert.Contains("The PIN is not correct.", Tap(screen, "Check PIN"));
            Do("answer Close");

            Tap(screen, "Resend Email");
            Assert.Contains("toast: Email re-sent", phone.Log);
            // Resending adds a second registration mail to the outbox, not a replacement.
            Assert.Equal(2, Regex.Matches(store.Get("/outbox?to=lee.park@mail.example"), "Your registration PIN").Count);

            // Taken before Change Email, so this is the newest PIN of the registration about to be
            // cancelled.
            var pin = Pin("lee.park@mail.example");
            screen = Tap(screen, "Change Email");
            Assert.Contains("entry \"First\": Lee\n[4] entry \"Last\": Park", screen);
            screen = Tap(screen, "Already have a code?");
            Type(screen, "*****", pin);
            // The PIN was valid when mailed; it fails here only because Change Email cancelled
            // that registration.
            Assert.Contains("not found or was cancelled", Tap(screen, "Check PIN"));
        }

        /// <summary>Each registration step checks its fields, and Finish creates the account and logs in.</summary>
        [Fact]
        public void CompletesTheRegistrationSteps()
        {
            var screen = Register("Noor", "Haddad", "noor.haddad@mail.example");
            Type(screen, "*****", Pin("noor.haddad@mail.example"));
            screen = Tap(screen, "Check PIN");
            Assert.Contains("Name: Noor Haddad", screen);
            Type(screen, "Requested Username", "noorh");
            Type(screen, "Password", "noor2026");
            // The confirmation is mistyped on purpose so Continue is refused with a toast before
            // it is corrected.
            Type(screen, "Confirm Password", "noor2062");
            Type(screen, "Company Name", "Haddad Tile");
            Tap(screen, "Continue");
            Assert.Contains("toast: Passwords do not match", phone.Log);
            Type(screen, "Confirm Password", "noor2026");

            screen = Tap(screen, "Continue");
            Assert.Contains("entry \"\": Noor Haddad", screen);
            Type(screen, "Address Line 1", "42 Elm St");
            Type(screen, "City", "Boise");
            Pick(screen, "(Alaska", "Idaho");
            Type(screen, "ZIP code", "83702");
            screen = Tap(screen, "Continue");

            Pick(screen, "(Search engine", "A friend");
            Pick(screen, "(Contractor", "Homeowner");
            screen = Tap(screen, "Continue");
            // The first Finish, before the terms are accepted, must be refused with a toast.
            Tap(screen, "button: Finish");
            Assert.Contains("toast: You must accept the Terms and Conditions.", phone.Log);
            Tap(screen, "Accept terms");
            Assert.Contains("Your account has been created!", Tap(screen, "button: Finish"));
            Assert.Contains("Your user name is noorh.", store.Get("/outbox?to=noor.haddad@mail.example"));
            // The new account is logged in with the WEB customer code once registration finishes.
            Assert.Contains("noor.haddad@mail.example (WEB)", Menu("| My Account"));
        }

        /// <summary>An unknown email and a wrong PIN are refused; the right PIN lets sam set a new
        /// password, and only the new one logs in.</summary>
        [Fact]
        public void ResetsAForgottenPassword()
        {
            var screen = Tap(Menu("| Login"), "Forgot Password?");
            Type(screen, "Email Address", "sam@boltelectric.example");
            // A near-miss of the real address is refused in a dialog, closed before the right
            // address is typed.
            Assert.Contains("No account was found for that email address.", Tap(screen, "Reset Password"));
            Do("answer Close");
            Type(screen, "Email Address", "sam.ortiz@boltelectric.example");
            screen = Tap(screen, "Reset Password");
            var pin = Pin("sam.ortiz@boltelectric.example");
            Type(screen, "*****", Wrong(pin));
            Assert.Contains("The PIN is not correct.", Tap(screen, "Check PIN"));
            Do("answer Close");
            Type(screen, "*****", pin);

            screen = Tap(screen, "Check PIN");
            Type(screen, "Enter new password", "ortiz77");
            Type(screen, "Confirm password", "ortiz77");
            Assert.Contains("Password reset successful!", Tap(screen, "Reset Password"));
            // Closing the success dialog leads to the login page, where the old password must now
            // fail and the new one succeed.
            screen = Do("answer Close");
            Type(screen, "Username", "sam");
            Type(screen, "\"Password\"", "sam123");
            Tap(screen, "Sign In");
            Assert.Contains("toast: Failed to log in", phone.Log);
            Type(screen, "\"Password\"", "ortiz77");
            Assert.Contains("(HomePage)", Tap(screen, "Sign In"));
        }

        /// <summary>Casey acts for her second customer code and back.</summary>
        [Fact]
        public void SwitchesTheActiveCustomerCode()
        {
            // This user has two customer codes; the picker switches the active one, which is also
            // stored in the app.
            LogIn("casey", "casey123");
            var screen = Menu("| My Account");
            Assert.Contains("casey.nguyen@acme.example (ACME01)", screen);
            screen = Pick(screen, "picker", "ACME03 - Acme Supply Yard");
            Assert.Contains("toast: Updated Account to 'ACME03 - Acme Supply Yard'", phone.Log);
            Assert.Contains("casey.nguyen@acme.example (ACME03)\nAcme Supply Yard", screen);
            Assert.Equal("ACME03", phone.Run(() => StorageHelper.GetCustomerCode()));
            // Picking the first code again must show it and its company again.
            Assert.Contains("(ACME01)\nAcme Builders", Pick(screen, "picker", "ACME01 - Acme Builders"));
        }

        /// <summary>The rep acts for one of his customers, then returns to his default customer.</summary>
        [Fact]
        public void ActsForACustomerAsSalesRep()
        {
            LogIn("rep", "rep123");
            var screen = Tap(Menu("| My Account"), "Salesrep Accounts");
            // The return button is disabled while the rep already acts for his default customer.
            Assert.Contains("button: Return to Default Customer (disabled)", screen);
            Assert.Contains("SR07", screen);
            Assert.Contains("CASA03 | Casa Plumbing", screen);

            screen = Tap(screen, "BOLT02");
            Assert.Contains("toast: You are now operating under customer (BOLT02) Bolt Electric", phone.Log);
            Assert.Contains("chris.vega@solri.example (BOLT02)\nBolt Electric", screen);
            screen = Tap(Tap(screen, "Salesrep Accounts"), "Return to Default Customer");
            Assert.Contains("toast: You are now operating under customer (HOUSE) Default", phone.Log);
            Assert.Contains("chris.vega@solri.example (HOUSE)", screen);
        }

        /// <summary>Casey edits her profile; an email of another account is refused.</summary>
        [Fact]
        public void EditsMyProfile()
        {
            LogIn("casey", "casey123");
            var screen = Tap(Menu("| My Account"), "My Profile");
            Assert.Contains("entry \"\": casey.nguyen@acme.example", screen);
            Assert.Contains("Default Ship Type\n[6] picker \"\": UPS Ground", screen);
            // Another account's email is refused in a dialog; the address is put back before the
            // real edits so the save can succeed.
            Type(screen, "Email Address", "jamie.lee@acme.example");
            Assert.Contains("That email address is used by another account.", Tap(screen, "Save Changes"));
            Do("answer Close");

            Type(screen, "Email Address", "casey.nguyen@acme.example");
            Type(screen, "First Name", "Cassie");
            Pick(screen, "(UPS Ground", "Customer pickup");
            // The saved profile page shows the new first name with the unchanged last name and
            // username.
            Assert.Contains("\nCassie Nguyen\ncasey\n", Tap(screen, "Save Changes"));
            Assert.Contains("toast: Profile saved.", phone.Log);
            Do("back");
            // Reopening My Profile checks that the name and ship type were stored, not only shown.
            screen = Tap(Do("show"), "My Profile");
            Assert.Contains("entry \"\": Cassie", screen);
            Assert.Contains("picker \"\": Customer pickup", screen);
        }

        /// <summary>Turning off the checkout password needs a login (declining it turns the switch
        /// back on), not again within five minutes; Clear Synced Data empties the synced tables.</summary>
        [Fact]
        public void KeepsPreferencesAndClearsSyncedData()
        {
            LogIn("retail", "retail123");
            // The number of the checkout-password switch is read once and reused for every toggle,
            // so it must keep the same number as the page redraws.
            var toggle = "toggle " + Store.N(Menu("| Preferences"), "switch: off");
            // Turning the checkout password on needs no login.
            Do(toggle);
            Assert.True(phone.Run(() => StorageHelper.GetAppPreferences().RequirePasswordOnCheckout));
            // Turning it off asks for a login; closing that popup and then the page leaves the
            // switch on again.
            var screen = Do(toggle);
            Assert.Contains("## popup: LoginView", screen);
            Tap(screen, "[image closeIcon2.png]");
            Assert.Contains("switch: on", Tap(Do("show"), "Close"));

            Do(toggle);
            // A successful fingerprint in the login popup completes the turn-off.
            Assert.Contains("switch: off", Do("finger ok"));
            Assert.False(phone.Run(() => StorageHelper.GetAppPreferences().RequirePasswordOnCheckout));
            Do(toggle);
            // Turned on and off again right after that login, no popup appears, as it is within
            // the five-minute window.
            Assert.DoesNotContain("popup", Do(toggle));

            // An order template is inserted straight into local storage so Clear Synced Data has
            // something to remove.
            phone.Run(() => new OrderTemplateStorageHelper().Insert(new OrderTemplateHeader { UID = 7, Name = "Weekly" }));
            Tap(Do("show"), "Menu");
            // Clear Synced Data is chosen from the page's Menu and then confirmed with Yes before
            // the table is checked.
            Do("answer Clear Synced Data");
            Do("answer Yes");
            Assert.Contains("toast: Cleared Data!", phone.Log);
            Assert.Empty(phone.Run(() => new OrderTemplateStorageHelper().GetAll().ToList()));
        }
    }
}
