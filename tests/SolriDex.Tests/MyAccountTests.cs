/*
 * Drives the app's My Account area through a simulated phone that takes text commands and returns
 * each screen as text, checking what each role sees and the account's orders, invoices, statement,
 * quotes and backorders against the store's data. Each test opens its own phone with Open, reaches
 * the hub through Hub, which signs in only when the login page appears, and then walks screens by
 * tapping line numbers. Store.N finds the number of the line holding some text, and Item and After
 * turn such numbers into taps. Expected dates are computed from today with Day and Month, so data
 * counted back from today still matches. The class is in the "phone" collection, so xUnit does not
 * run it in parallel with other classes in that collection.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>My Account and the account's history, for the store's admin (Pat,
    /// every role), buyer (Jamie, AcctRecentOrders only) and super (Dana, SuperAdmin of Bolt Electric).
    /// Dates in store.json count back from today.</summary>
    [Collection("phone")]
    public class MyAccountTests
    {
        /// <summary>
        /// A fixed US culture makes dates month-first and month names English whatever the
        /// machine's culture, so they match the screens' text.
        /// </summary>
        static readonly CultureInfo Us = CultureInfo.GetCultureInfo("en-US");
        /// <summary>
        /// Supplied through the constructor and shared; each test makes its own phone from it, so
        /// phone state never carries between tests.
        /// </summary>
        readonly Store store;

        public MyAccountTests(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// Counts back from today, so a negative count is a future day: Day(-28) is 28 days ahead.
        /// The default "d" format drops leading zeros, while "MM/dd/yyyy" keeps them, so callers
        /// choose the format the screen uses.
        /// </summary>
        static string Day(int daysAgo, string format = "d") => DateTime.Today.AddDays(-daysAgo).ToString(format, Us);

        /// <summary>The picker's text for the month holding the day so many days ago.</summary>
        static string Month(int daysAgo) => Day(daysAgo, "yyyy - MMMM");

        /// <summary>From Home through the menu to My Account, signing in on the way when asked.</summary>
        static string Hub(Phone.Phone phone, string user)
        {
            var screen = phone.Do("menu");
            screen = phone.Do("tap " + Store.N(screen, "My Account"));
            // A phone already signed in goes straight to the hub and skips this branch. The
            // password is the user name followed by "123".
            if (screen.Contains("(LoginPage)"))
            {
                phone.Do("type " + Store.N(screen, "Username") + " " + user);
                phone.Do("type " + Store.N(screen, "Password") + " " + user + "123");
                // The Sign In number comes from the login screen read before typing; the screens
                // returned by the type commands are not kept.
                screen = phone.Do("tap " + Store.N(screen, "Sign In"));
            }
            // Every caller works from the hub's line numbers, so the test stops here rather than
            // at a confusing lookup later.
            Assert.Contains("(MyAccountHomePage)", screen);
            return screen;
        }

        /// <summary>
        /// The phone is returned undisposed; callers wrap it in using. The out value is the first
        /// screen after any popup is closed.
        /// </summary>
        static Phone.Phone Open(Store store, out string screen)
        {
            var phone = store.NewPhone();
            screen = phone.Start();
            // A popup over the start screen is closed with back so the next menu command acts on
            // the home page.
            if (screen.Contains("## popup:"))
                screen = phone.Do("back");
            return phone;
        }

        /// <summary>
        /// The screen passed in must be the one currently shown, since the number is read from it.
        /// </summary>
        static string Item(Phone.Phone phone, string screen, string text) => phone.Do("tap " + Store.N(screen, text));

        [Fact]
        public void HubShowsTheItemsOfEachRole()
        {
            using (var phone = Open(store, out var screen))
            {
                screen = Hub(phone, "buyer");
                Assert.Contains("jamie.lee@acme.example (ACME01)", screen);
                Assert.Contains("| Company Orders", screen);
                Assert.Contains("| Quotes", screen);
                foreach (var hidden in new[] { "Current Statement", "Invoices & Shipments", "Open Backorders", "Salesrep Accounts" })
                    Assert.DoesNotContain(hidden, screen);

                // Logging out returns to the home page, and the menu's Login item shows that the
                // session has ended.
                screen = Item(phone, screen, "Log Out");
                Assert.Contains("(HomePage)", screen);
                Assert.Contains("| Login", phone.Do("menu"));
            }
            // A fresh phone ensures the admin's session does not start signed in as the buyer.
            using (var phone = Open(store, out var screen))
            {
                screen = Hub(phone, "admin");
                phone.Do("back");
                // Opened again from the menu while signed in: the hub loads, no endless loader.
                screen = Hub(phone, "admin");
                Assert.DoesNotContain("(loading...)", screen);
                Assert.Contains("pat.morgan@acme.example (ACME01)", screen);
                foreach (var shown in new[] { "Current Statement", "Invoices & Shipments", "Open Backorders", "Salesrep Accounts", "My Orders" })
                    Assert.Contains("| " + shown, screen);
            }
        }

        /// <summary>No match gives an alert, one invoice opens it, an order not yet invoiced opens
        /// the order, and a PO shipped in two parts lists both shipments.</summary>
        [Fact]
        public void TrackOrderByNumberInvoiceOrPo()
        {
            using (var phone = Open(store, out var screen))
            {
                var hub = Hub(phone, "admin");
                // The entry's number is read once and reused after each back, which relies on the
                // hub keeping its layout.
                var entry = Store.N(hub, "Order, Invoice, or PO #");
                screen = phone.Do($"enter {entry} XYZ-1");
                Assert.Contains("No orders found for: 'XYZ-1'", screen);
                phone.Do("back");

                screen = phone.Do($"enter {entry} SO-10240");
                Assert.Contains("(OrderDetailPage)", screen);
                Assert.Contains("SG-CLR", screen);
                phone.Do("back");

                // The lower-case number still opens the invoice, so this search ignores case for
                // invoice numbers.
                screen = phone.Do($"enter {entry} inv-55037");
                Assert.Contains("(InvoiceDetailPage)", screen);
                Assert.Contains("$12.36", screen);
                phone.Do("back");

                // A PO shipped in two invoices gives the tracker popup instead of a single detail
                // page.
                screen = phone.Do($"enter {entry} PO-7781");
                Assert.Contains("## popup: OrderTrackerPopupView", screen);
                Assert.Contains("INV-55031 | $102.50", screen);
                Assert.Contains("INV-55037 | $12.36", screen);
                Item(phone, screen, "794612345699");
                // Tapping a tracking number opens an outside link; Opened records every link the
                // phone opened, and the latest one must carry that number.
                Assert.Contains("tracknumber_list=794612345699", phone.Opened.Last().ToString());
            }
        }

        [Fact]
        public void CurrentStatementAgesTheOpenInvoices()
        {
            using (var phone = Open(store, out var screen))
            {
                screen = Item(phone, Hub(phone, "admin"), "Current Statement");
                Assert.Contains("Solri Trade Supply / 1200 NW Front Ave / Portland, OR 97209", screen);
                // INV-53950 (78 days ago, net 30, $150 paid of $483.92) is 48 days past due.
                Assert.Contains("-$150.00", screen);
                // $483.92 less $150 paid leaves $333.92, and 48 days past due puts it in the 31-60
                // bucket.
                Assert.Matches(@"Past Due \(31-60\)\n\$333\.92\n", screen);
                // The date under INV-55031 is 28 days ahead of today, so that invoice is not yet
                // due.
                Assert.Matches(@"INV-55031\n\[\d+\] \(tap area\)\n" + Day(-28) + @"\n\$102\.50", screen);
                Assert.Matches(@"Total Due\n\$1,633\.62", screen);
                // The first "(tap area)" line found belongs to INV-53950, which the two asserts
                // below confirm.
                screen = Item(phone, screen, "(tap area)");
                Assert.Contains("== Invoice Details (InvoiceDetailPage)", screen);
                Assert.Contains("INV-53950", screen);
            }
        }

        [Fact]
        public void InvoicesByMonthAndAnInvoicesDetail()
        {
            using (var phone = Open(store, out var screen))
            {
                screen = Item(phone, Hub(phone, "admin"), "Invoices & Shipments");
                screen = phone.Do("pick 1 " + DateTime.Today.AddMonths(-11).ToString("yyyy - MMMM", Us));
                Assert.Contains("No invoices found!", screen);

                // Month(78) is the month holding INV-53950's date.
                screen = phone.Do("pick 1 " + Month(78));
                Assert.Contains(Day(78, "MM/dd/yyyy") + " | INV-53950 | $483.92", screen);
                screen = Item(phone, screen, "INV-53950");
                Assert.Matches(@"\$333\.92\nBALANCE DUE", screen);
                // The two dates are 78 and 48 days ago, 30 days apart, which matches net 30 terms.
                Assert.Contains(Day(78) + "\n" + Day(48) + "\nInvoice Date", screen);
                Assert.Matches(@"Applied Payment\n\$150\.00", screen);
                Item(phone, screen, "Track My Order");
                Assert.Contains("tracknum=1Z999AA10123456702", phone.Opened.Last().ToString());

                // The line's tap area opens the product; back returns to the invoice, so the
                // screen's numbers still hold for View Order.
                Assert.Contains("(SkuDetailPage)", Item(phone, screen, "(tap area)"));
                phone.Do("back");
                screen = Item(phone, screen, "View Order");
                Assert.Contains("== Order - SO-10015", screen);
            }
        }

        [Fact]
        public void OrderDetailShowsLinesAndRelatedInvoices()
        {
            using (var phone = Open(store, out var screen))
            {
                var hub = Hub(phone, "admin");
                // The invoice number is searched for, and View Order leads from that invoice to
                // its order.
                screen = Item(phone, phone.Do($"enter {Store.N(hub, "Order, Invoice, or PO #")} INV-54870"), "View Order");
                Assert.Contains("== Order - SO-10198", screen);
                Assert.Contains("Riverside job site / 1500 SE Water Ave", screen);
                Assert.Contains(DateTime.Today.AddDays(-20).ToString("D", Us), screen);
                // Four of the GFCI breaker at $51.30 each.
                Assert.Matches(@"BR-GFCI-20\n\[\d+\] \(tap area\)\n4/EA\n\$51\.30", screen);
                // After is used because the tappable line sits below the part number, not on it.
                Assert.Contains("== Breaker 20 A single pole, plug-on (SkuDetailPage)", phone.Do("tap " + After(screen, "BR-20-1P")));
                screen = phone.Do("back");
                // The first numbered line below the heading opens the first related invoice.
                screen = phone.Do("tap " + After(screen, "Related Invoices"));
                Assert.Contains("(InvoiceDetailPage)", screen);
                Assert.Contains("INV-54870", screen);
            }
        }

        [Fact]
        public void CompanyOrdersByMonth()
        {
            using (var phone = Open(store, out var screen))
            {
                screen = Item(phone, Hub(phone, "buyer"), "Company Orders");
                screen = phone.Do("pick 1 " + DateTime.Today.AddMonths(-11).ToString("yyyy - MMMM", Us));
                Assert.Contains("No orders found!", screen);
                // Pat's order is the company's, so Jamie sees it too.
                screen = phone.Do("pick 1 " + Month(4));
                Assert.Contains(Day(4, "MM/dd/yyyy") + " | SO-10231 | PO-7781", screen);
                screen = Item(phone, screen, "SO-10231");
                Assert.Contains("== Order - SO-10231", screen);
                Assert.Contains("HB-38-2", screen);
            }
        }

        [Fact]
        public void MyOrdersAndACartRecord()
        {
            using (var phone = Open(store, out var screen))
            {
                screen = Item(phone, Hub(phone, "buyer"), "My Orders");
                // My Orders holds only the user's own orders, so the company order seen under
                // Company Orders is missing here.
                screen = phone.Do("pick 1 " + Month(4));
                Assert.DoesNotContain("SO-10231", screen);
                screen = phone.Do("pick 1 " + Month(20));
                Assert.Contains(Day(20, "MM/dd/yyyy") + " | SO-10198 | PO-7702", screen);
                screen = Item(phone, screen, "SO-10198");
                Assert.Contains("== Cart - 900088 (CartDetailPage)", screen);
                Assert.Contains("Riverside job site / 1500 SE Water Ave", screen);
                Assert.Contains("Call site lead before delivery.", screen);
                Assert.Matches(@"Sub Total\n\$770\.86", screen);
            }
        }

        /// <summary>Dana orders Bolt Electric's quote: the PO is required, the quote becomes an
        /// order among the company's, and a second submission is refused.</summary>
        [Fact]
        public void QuoteDetailAndSubmittingItForPurchase()
        {
            using (var phone = Open(store, out var screen))
            {
                screen = Item(phone, Hub(phone, "super"), "Quotes");
                screen = phone.Do("pick 1 " + Month(3));
                screen = Item(phone, screen, "Q-3005");
                Assert.Contains("== Quote - Q-3005", screen);
                // 20 at $49.00 gives the $980.00 line sub total checked next.
                Assert.Matches(@"BR-GFCI-20\n\[\d+\] \(tap area\)\n20/EA\n\$49\.00", screen);
                Assert.Matches(@"Line Sub Total:\n\$980\.00", screen);

                var form = Item(phone, screen, "Submit Quote For Purchase");
                Assert.Contains("toast: Must enter PO Number", Item(phone, form, "Submit"));
                phone.Do($"type {Store.N(form, "PO Number")} BE-2300");
                phone.Do($"type {Store.N(form, "Instructions")} Deliver to dock 2");
                Assert.Contains("toast: Thank you.", Item(phone, form, "Submit"));

                // Reopening the form with a new PO is refused, because the quote has already been
                // submitted once.
                form = Item(phone, screen, "Submit Quote For Purchase");
                phone.Do($"type {Store.N(form, "PO Number")} BE-2301");
                Assert.Contains("Failed to submit quote for purchase.", Item(phone, form, "Submit"));
                phone.Do("back");
                phone.Do("back");
                phone.Do("back");
                phone.Do("back");

                // Show returns the current screen without acting on it, and its numbers are used
                // for the tap.
                screen = Item(phone, phone.Do("show"), "Company Orders");
                // The new order is dated today and carries the PO entered above.
                Assert.Matches(DateTime.Today.ToString("MM/dd/yyyy", Us) + @" \| SO-\d+ \| BE-2300", screen);
            }
        }

        [Fact]
        public void OpenBackordersAndAnExpediteRequest()
        {
            using (var phone = Open(store, out var screen))
            {
                screen = Item(phone, Hub(phone, "admin"), "Open Backorders");
                // SO-10198 ordered 4 GFCI breakers; one invoice shipped 2.
                Assert.Contains("BR-GFCI-20 | 2 | $102.60 |", screen);
                Assert.Contains("Order: SO-10198 | Date: " + Day(20, "MM/dd/yyyy"), screen);

                screen = Item(phone, screen, "BR-GFCI-20");
                Assert.Contains("(RequestOrderStatusPage)", screen);
                Assert.Contains("entry \"\": SO-10198", screen);
                Assert.Contains("entry \"\": Pat Morgan", screen);
                // The name entry is found by its pre-filled text, so its number is read before the
                // field is cleared.
                var name = Store.N(screen, "Pat Morgan");
                // Typing nothing after the number empties the field, which the next tap rejects.
                phone.Do($"type {name} ");
                Assert.Contains("toast: Name is required", Item(phone, screen, "Requst ETA"));
                phone.Do($"type {name} Pat Morgan");
                // The note editor is found by the name shown on its line.
                phone.Do($"type {Store.N(screen, "borderededitor")} Needed for Friday's job");
                screen = Item(phone, screen, "Requst ETA");
                Assert.Contains("toast: Successfully submitted request!", screen);
                Assert.Contains("(OpenBackordersPage)", screen);
                // The request is read back from the store's outbox, filtered by recipient.
                var mail = store.Get("outbox?to=orders@solri.example");
                Assert.Contains("Order status request for SO-10198", mail);
                Assert.Contains("Needed for Friday's job BR-GFCI-20", mail);
            }
        }

        /// <summary>The number of the first actionable line below the line holding text.</summary>
        static string After(string screen, string text)
        {
            // IndexOf returns -1 when the text is missing, and Substring then throws, so the test
            // fails at this point.
            var rest = screen.Substring(screen.IndexOf(text, StringComparison.Ordinal));
            // The match is the first numbered line after that text; if there is none, the result
            // is an empty string.
            return System.Text.RegularExpressions.Regex.Match(rest, @"\n\[(\d+)\]").Groups[1].Value;
        }
    }
}
