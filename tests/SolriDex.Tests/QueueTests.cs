/*
 * Exercises the offline queue: tests sign in through a deep link, go offline on the simulated
 * phone, queue template, favourite and wish-list actions under names, and then check how the queue
 * is listed, kept and processed. The helpers build on each other: SignIn starts the app and signs
 * in, OfflineTemplate syncs templates before going offline, Queue drives the naming dialog, and
 * Enqueue writes actions straight through OfflineQueueHelper via phone.Run, bypassing the pages.
 * Queued actions belong to a user, so each test picks who signs in and who owns what it enqueues.
 * One test reopens a phone on the same data directory to show the queue survives a restart.
 */
using System;
using System.Text.RegularExpressions;
using ApiModels;
using SolriDex.Helpers;
using Xunit;
using Device = Phone.Phone;

namespace SolriDex.Tests
{
    /// <summary>Going offline and back, queueing work offline, the queue page.</summary>
    [Collection("phone")]
    public class QueueTests
    {
        /// <summary>
        /// Base of every deep link that SignIn opens.
        /// </summary>
        const string Link = "https://store.api.example/";
        readonly Store store;

        public QueueTests(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// Callers pass the latest screen so the text is looked up in what is shown now.
        /// </summary>
        static string Tap(Device phone, string screen, string text) => phone.Do("tap " + Store.N(screen, text));

        /// <summary>Taps a toolbar item: its number stands right before its name.</summary>
        static string Toolbar(Device phone, string screen, string item) => phone.Do("tap " + Regex.Match(screen, @"\[(\d+)\] " + item).Groups[1].Value);

        /// <summary>Opens the link (templates by default), closes the "what's new" popup over the login page and signs in.</summary>
        static string SignIn(Device phone, string user, string link = "ordertemplates")
        {
            phone.Start(Link + link);
            // Start's screen is not used; the screen after back holds the login fields.
            var screen = phone.Do("back");
            phone.Do($"type {Store.N(screen, "Username")} {user}");
            // The password is the user name followed by 123, the same pattern Login uses in the
            // product tests.
            phone.Do($"type {Store.N(screen, "Password")} {user}123");
            return Tap(phone, screen, "Sign In");
        }

        /// <summary>Signs in through the templates link, syncs them, goes offline and opens the template.</summary>
        static string OfflineTemplate(Device phone)
        {
            // Sync must run while online so that the template is available offline; its row has to
            // read Synced.
            var screen = Toolbar(phone, SignIn(phone, "admin"), "Sync");
            Assert.Contains("Weekly yard restock | [image angleDown.png] | Fasteners and gloves for the yard | Synced", screen);
            // Going offline first shows the lost-connection prompt, and its Go Offline button
            // opens the offline home.
            screen = Tap(phone, phone.Do("offline"), "Go Offline");
            return Tap(phone, Tap(phone, screen, "Order Templates"), "Weekly yard restock");
        }

        /// <summary>Taps the button and adds the action under the name given, or the one offered.</summary>
        static string Queue(Device phone, string screen, string button, string name = null)
        {
            screen = Tap(phone, screen, button);
            // With no name, the label the dialog offers is kept, as the QC: default later seen on
            // the queue page shows.
            if (name != null)
                screen = phone.Do($"type {Store.N(screen, "Name or label")} {name}");
            return Tap(phone, screen, "ADD");
        }

        /// <summary>Types the quantity into the entry on the line of the part.</summary>
        static string Quantity(Device phone, string screen, string part, int qty) =>
            phone.Do($"type {Regex.Match(screen, part + @"[^\n]*\[(\d+)\] entry").Groups[1].Value} {qty}");

        /// <summary>Puts an action in the user's queue as the offline pages do.</summary>
        static void Enqueue(Device phone, string user, string name, long id, params (string PartNo, int Qty)[] items) =>
            phone.Run(() => OfflineQueueHelper.Enqueue(new QueueableAction(user, id == 0 ? QueueTypes.AddToCart : QueueTypes.QuickCheckout, name, AddedFromLocations.Favourite)
            {
                ID = id,
                Items = Array.ConvertAll(items, i => new QueueableItem { PartNo = i.PartNo, Quantity = i.Qty })
            }));

        /// <summary>Signs admin in and queues a tape, glasses and a hammer.</summary>
        static Device ThreeQueued(Device phone)
        {
            // Signs in first; the three actions that follow are add-to-carts of one item each,
            // owned by the same user.
            SignIn(phone, "admin");
            Enqueue(phone, "admin", "Tape", 0, ("TM-25", 2));
            Enqueue(phone, "admin", "Glasses", 0, ("SG-CLR", 12));
            Enqueue(phone, "admin", "Hammer", 0, ("HM-16", 1));
            return phone;
        }

        /// <summary>Losing the connection offers "Go Offline"; back in time, the page stays;
        /// offline the home and menu hold the offline work; online again the app is rebuilt.</summary>
        [Fact]
        public void GoesOfflineAndComesBackOnline()
        {
            using (var phone = store.NewPhone())
            {
                SignIn(phone, "admin");
                // Without Go Offline the app only reports the lost connection, and reconnecting
                // must leave the user on the same page.
                var screen = phone.Do("offline");
                Assert.Contains("You have lost internet access. / Attempting to reconnect...", screen);
                screen = phone.Do("online");
                Assert.Contains("toast: Connection Re-established", screen);
                Assert.Contains("== Order Templates (OrderTemplatesOverviewPage)", screen);
                Assert.DoesNotContain("Go Offline", screen);

                // This time Go Offline is chosen, which switches to the offline home and its
                // reduced menu.
                screen = Tap(phone, phone.Do("offline"), "Go Offline");
                Assert.Contains("(OfflineHomePage)", screen);
                Assert.Contains("You Have 0 Queued Action(s)", screen);
                screen = phone.Do("menu");
                Assert.Contains("| Wish Lists", screen);
                Assert.Contains("| Manage Queue", screen);
                Assert.DoesNotContain("| My Account", screen);

                // Coming back after going offline rebuilds the app from home, unlike the plain
                // reconnect above.
                screen = phone.Do("online");
                Assert.Contains("(HomePage)", screen);
                Assert.Contains("| Fasteners", screen);
            }
        }

        /// <summary>A template's add-to-cart and quick checkout queued offline under names
        /// (an empty name refused, a cancel adds nothing), kept in SQLite over a restart.</summary>
        [Fact]
        public void QueuesTemplateWorkOfflineUnderAName()
        {
            string dir;
            using (var phone = store.NewPhone())
            {
                // Kept so that a second phone can start on the same stored data.
                dir = phone.DataDir;
                var screen = OfflineTemplate(phone);
                // Raises one line's quantity to 3; all four template items are queued, as the
                // queue page later counts.
                Assert.Contains("entry \"\": 3 |", Quantity(phone, screen, "GL-NIT-L", 3));
                screen = Tap(phone, screen, "Add To Cart");
                // The default label is ATC: followed by OT and the template name.
                Assert.Contains("entry \"Name or label for action\": ATC: OT Weekly yard restock", screen);
                // An empty name followed by ADD is refused; CANCEL then closes the dialog without
                // queueing anything or showing a toast.
                screen = phone.Do($"type {Store.N(screen, "Name or label")} ");
                screen = Tap(phone, screen, "ADD");
                Assert.Contains("toast: This field is required", screen);
                screen = Tap(phone, screen, "CANCEL");
                Assert.DoesNotContain("toast:", screen);

                Assert.Contains("toast: Successfully queued Add To Cart", Queue(phone, screen, "Add To Cart", "Yard Monday"));
                screen = Queue(phone, screen, "Quick Checkout");
                Assert.Contains("toast: Successfully queued Quick Checkout", screen);
                phone.Do("back");
                screen = phone.Do("back");
                Assert.Contains("You Have 2 Queued Action(s)", screen);
            }
            // A new phone on the old directory, started offline, so both actions can only come
            // from storage.
            using (var phone = new Device(dir))
            {
                var screen = phone.Start(online: false);
                Assert.Contains("You Have 2 Queued Action(s)", screen);
                screen = Tap(phone, screen, "Manage Queue");
                Assert.Contains("Yard Monday | Type: AddToCart | 4 Item(s)", screen);
                Assert.Contains("QC: OT Weekly yard restock | Type: QuickCheckout | 4 Item(s)", screen);
                // Offline the queue page offers no way to process.
                Assert.DoesNotContain("Process Queue", screen);
            }
        }

        /// <summary>A favourite's and a wish list's add-to-cart queued offline, the lists
        /// synced online from My Account first.</summary>
        [Fact]
        public void QueuesFavoriteAndWishListAddToCart()
        {
            using (var phone = store.NewPhone())
            {
                // Favorites and Wish Lists are synced from My Account while still online.
                var screen = Toolbar(phone, Tap(phone, SignIn(phone, "retail", "myaccount/myaccount"), "Favorites"), "Sync");
                Assert.Contains("Garage | Synced", screen);
                screen = Toolbar(phone, Tap(phone, phone.Do("back"), "Wish Lists"), "Sync");
                // The wish list row carries a date, matched loosely as digits and slashes.
                Assert.Matches(@"Workshop \| [\d/]+ \| Synced", screen);
                screen = Tap(phone, phone.Do("offline"), "Go Offline");
                screen = Tap(phone, Tap(phone, Tap(phone, screen, "Favorites"), "Garage"), "HM-16");
                // A favourite item asks for a quantity first; the default label combines FAV, the
                // part and that quantity.
                screen = Tap(phone, phone.Do($"type {Store.N(screen, "Qty")} 5"), "CONTINUE");
                Assert.Contains("entry \"Name or label for action\": ATC: FAV HM-16: 5", screen);
                Assert.Contains("toast: Successfully queued Add To Cart", Tap(phone, screen, "ADD"));
                phone.Do("back");
                screen = Tap(phone, Tap(phone, phone.Do("back"), "Wish Lists"), "Workshop");
                // The wish list action carries both of its items.
                Assert.Contains("toast: Successfully queued Add To Cart", Queue(phone, screen, "Add To Cart", "Workshop tools"));
                phone.Do("back");
                screen = Tap(phone, phone.Do("back"), "Manage Queue");
                Assert.Contains("ATC: FAV HM-16: 5 | Type: AddToCart | 1 Item(s)", screen);
                Assert.Contains("Workshop tools | Type: AddToCart | 2 Item(s)", screen);
            }
        }

        /// <summary>Back online the app offers to process the queue; the quick checkout
        /// (its PO checked) places an order, the add-to-cart fills the cart with what was queued.</summary>
        [Fact]
        public void ProcessesTheQueueOnReturn()
        {
            using (var phone = store.NewPhone())
            {
                var screen = OfflineTemplate(phone);
                Assert.Contains("entry \"\": 3 |", Quantity(phone, screen, "GL-NIT-L", 3));
                Queue(phone, screen, "Add To Cart", "Yard Monday");
                Queue(phone, screen, "Quick Checkout");
                // Reconnecting with queued actions asks whether to process them; Yes starts with
                // the quick checkout.
                screen = phone.Do("online");
                Assert.Contains("You have 2 items in your offline queue. Would you like to process them now?", screen);
                screen = phone.Do("answer Yes");
                Assert.Contains("QC: OT Weekly yard restock", screen);
                // The checkout totals add up: 138.96 + 25.00 shipping + 0.00 tax = 163.96.
                Assert.Contains("Sub Total\n$138.96\nEst. Shipping\n$25.00\nEst. Tax\n$0.00\nEst. Total\n$163.96", screen);
                // A PO number is required; the first attempt is refused with a toast.
                Assert.Contains("toast: PO Number is required", Tap(phone, screen, "PROCESS ACTION"));
                phone.Do($"type {Store.N(screen, "Enter a PO #")} PO-7731");
                screen = Tap(phone, screen, "PROCESS ACTION");
                Assert.Matches(@"Cart number: \d+ has been submitted", screen);
                screen = phone.Do("answer Close");
                Assert.Contains("Yard Monday", screen);
                // The add-to-cart shows the quantity of 3 that was set before queueing.
                Assert.Contains("GL-NIT-L | 3 | $14.20", screen);
                screen = Tap(phone, screen, "PROCESS ACTION");
                Assert.Contains("toast: Queue processed", screen);
                Assert.DoesNotContain("Queued Action(s)", screen);
                // The cart then holds the queued part.
                Assert.Contains("Part # GL-NIT-L", Toolbar(phone, screen, "Cart"));
            }
        }

        /// <summary>The queue page: a skipped action stays, a processed or deleted one goes, Clear
        /// empties it; offline a row can only be deleted.</summary>
        [Fact]
        public void WorksTheQueuePageRowByRow()
        {
            using (var phone = ThreeQueued(store.NewPhone()))
            {
                var screen = Tap(phone, phone.Do("menu"), "Manage Queue");
                // Tapping a row while online offers a choice; Process Action opens the action, and
                // SKIP leaves it in the queue.
                Assert.Contains("choose: What do you want to do?", Tap(phone, screen, "Tape"));
                screen = Tap(phone, phone.Do("answer Process Action"), "SKIP");
                Assert.Contains("Tape | Type: AddToCart | 1 Item(s)", screen);
                Tap(phone, screen, "Tape");
                screen = Tap(phone, phone.Do("answer Process Action"), "PROCESS ACTION");
                Assert.DoesNotContain("Tape", screen);
                Tap(phone, screen, "Glasses");
                // Delete asks for confirmation, and Yes removes only that row.
                phone.Do("answer Delete");
                screen = phone.Do("answer Yes");
                Assert.DoesNotContain("Glasses", screen);
                Assert.Contains("Hammer | Type: AddToCart", screen);

                screen = Tap(phone, phone.Do("offline"), "Go Offline");
                screen = Tap(phone, Tap(phone, screen, "Manage Queue"), "Hammer");
                // Offline the choice offers only Delete and Cancel.
                Assert.Contains("answer: Delete |  | Cancel", screen);
                screen = Toolbar(phone, phone.Do("answer Cancel"), "Clear");
                screen = phone.Do("answer Yes");
                Assert.DoesNotContain("Hammer", screen);
                // Clear empties the store as well: the helper counts zero actions for the user.
                Assert.Equal(0, phone.Run(() => OfflineQueueHelper.GetQueueSize("admin")));
            }
        }

        /// <summary>Processing stopped halfway keeps the actions not yet done, and the home banner
        /// counts what is left; actions skipped in a run stay and a processed one goes.</summary>
        [Fact]
        public void CancellingHalfwayKeepsTheRest()
        {
            using (var phone = ThreeQueued(store.NewPhone()))
            {
                Tap(phone, phone.Do("offline"), "Go Offline");
                var screen = phone.Do("online");
                Assert.Contains("You have 3 items in your offline queue.", screen);
                screen = phone.Do("answer Yes");
                // The run shows Hammer, the last one enqueued, first, and Glasses after it.
                Assert.Contains("Hammer\n[2] HM-16 | 1", screen);
                screen = Tap(phone, screen, "PROCESS ACTION");
                Assert.Contains("Glasses\n", screen);
                // Leaving mid-run asks whether to skip the remaining actions; Yes keeps the two
                // that were not processed.
                screen = phone.Do("tap 1");
                Assert.Contains("Are you sure you want to skip remaining Queued Actions?", screen);
                screen = phone.Do("answer Yes");
                Assert.Contains("toast: Queue processed. 2 actions skipped.", screen);
                Assert.Contains("You Have 2 Queued Action(s)", screen);

                // A second run from the queue page: Glasses is processed and Tape is skipped, so
                // only Glasses leaves.
                screen = Tap(phone, Tap(phone, phone.Do("menu"), "Manage Queue"), "Process Queue");
                screen = Tap(phone, Tap(phone, screen, "PROCESS ACTION"), "SKIP");
                Assert.Contains("toast: Queue processed. 1 actions skipped.", screen);
                Assert.DoesNotContain("Glasses", screen);
                Assert.Contains("Tape | Type: AddToCart", screen);
            }
        }

        /// <summary>Actions whose items or template the store no longer has: a partly added one is
        /// done with the missing item named, the others stay queued.</summary>
        [Fact]
        public void KeepsActionsWhoseItemsAreGone()
        {
            using (var phone = store.NewPhone())
            {
                SignIn(phone, "admin");
                // Three actions: one with only a missing part, one mixing it with a known part,
                // and a quick checkout for a template that does not exist.
                Enqueue(phone, "admin", "Old cable", 0, ("XX-GONE", 2));
                Enqueue(phone, "admin", "Mixed", 0, ("XX-GONE", 1), ("TM-25", 2));
                Enqueue(phone, "admin", "Old template", 99, ("TM-25", 1));
                var screen = Tap(phone, Tap(phone, phone.Do("menu"), "Manage Queue"), "Process Queue");
                // The quick checkout for the missing template fails first, and it stays queued.
                Assert.Contains("There was an issue getting the checkout data for template id: 99", screen);
                screen = Tap(phone, phone.Do("answer Close"), "PROCESS ACTION");
                // The mixed action adds its known part, names the missing one, and counts as done.
                Assert.Contains("The following items were not added to your cart: XX-GONE", screen);
                screen = Tap(phone, phone.Do("answer Close"), "PROCESS ACTION");
                // Only missing parts means nothing was added, so that action stays.
                Assert.Contains("None of the requested items were added to your cart.", screen);
                screen = phone.Do("answer Close");
                // The two skipped actions are the two that failed.
                Assert.Contains("toast: Queue processed. 2 actions skipped.", screen);
                Assert.Contains("Old cable | Type: AddToCart", screen);
                Assert.Contains("Old template | Type: QuickCheckout", screen);
                Assert.DoesNotContain("Mixed", screen);
            }
        }

        /// <summary>Each user sees only their own queue.</summary>
        [Fact]
        public void ShowsOnlyTheSignedInUsersQueue()
        {
            using (var phone = store.NewPhone())
            {
                SignIn(phone, "buyer");
                // Both actions are stored on the same phone; after signing in as buyer, only
                // buyer's action is counted and listed.
                Enqueue(phone, "admin", "Admin bolts", 0, ("HB-38-2", 100));
                Enqueue(phone, "buyer", "Buyer gloves", 0, ("GL-NIT-L", 1));
                var screen = phone.Do("back");
                Assert.Contains("You Have 1 Queued Action(s)", screen);
                screen = Tap(phone, phone.Do("menu"), "Manage Queue");
                Assert.Contains("Buyer gloves", screen);
                Assert.DoesNotContain("Admin bolts", screen);
            }
        }
    }
}
