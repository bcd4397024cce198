using System;
using System.Text.RegularExpressions;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>Favourites, wish lists, order templates and frequent purchases from the
    /// start, signed in through My Account; offline copies are read back after "Go Offline". Each
    /// test keeps to lists no other test changes, as the store is shared.</summary>
    [Collection("phone")]
    public class ListsTests : IDisposable
    {
        readonly Store store;
        readonly Phone.Phone phone;
        static readonly string Today = DateTime.Now.ToString("MM/dd/yyyy");

        public ListsTests(Store store)
        {
            this.store = store;
            phone = store.NewPhone();
        }

        public void Dispose() => phone.Dispose();

        string Do(string command) => phone.Do(command);

        /// <summary>Starts the phone, opens My Account as a guest and signs in there.</summary>
        string SignIn(string user)
        {
            phone.Start();
            Do("back");
            var screen = Tap(Do("menu"), "My Account");
            Type(screen, "Username", user);
            screen = Do("enter " + At(screen, "Password") + " " + user + "123");
            Assert.Contains("(MyAccountHomePage)", screen);
            return screen;
        }

        /// <summary>The number of the line holding text, plus offset (a row's context actions follow it).</summary>
        static int At(string screen, string text, int offset = 0) => int.Parse(Store.N(screen, text)) + offset;

        string Tap(string screen, string text, int offset = 0) => Do("tap " + At(screen, text, offset));

        string Type(string screen, string field, string text) => Do("type " + At(screen, field) + " " + text);

        /// <summary>Taps a toolbar item, which shares its line with the others.</summary>
        string Bar(string screen, string text) =>
            Do("tap " + Regex.Match(screen, @"\[(\d+)\] " + text + @"\b").Groups[1].Value);

        /// <summary>Cuts the network, takes "Go Offline" and opens an entry of the offline home.</summary>
        string OfflineTo(string entry)
        {
            var screen = Tap(Do("offline"), "Go Offline");
            Assert.Contains("(OfflineHomePage)", screen);
            return Tap(screen, entry);
        }

        /// <summary>Opens a product found through the Home page's search box.</summary>
        string Product(string keyword, string partNo)
        {
            Do("menu");
            var screen = Do("tap 1");
            screen = Do("enter " + At(screen, "entry \"Search\"") + " " + keyword);
            screen = Do("enter " + At(screen, "entry \"Search\"") + " " + keyword);
            screen = Tap(screen, "Item # " + partNo);
            Assert.Contains("(SkuDetailPage)", screen);
            return screen;
        }

        /// <summary>SkuDetail's "Add to..." Favorites ticks the categories holding the item;
        /// unticking one and naming a new one moves the item.</summary>
        [Fact]
        public void FavouriteCategoriesTakeAndDropAnItem()
        {
            SignIn("admin");
            var screen = Product("hex bolt", "HB-38-2");
            Tap(screen, "Add to...");
            screen = Do("answer Favorites");
            Assert.Contains("Shop supplies | ✓", screen);
            Tap(screen, "Shop supplies");
            Type(screen, "Category Name", "Bolts");
            screen = Tap(screen, "SAVE");
            Assert.Contains("toast: Favorites saved successfully!", screen);

            Tap(screen, "Add to...");
            screen = Do("answer Favorites");
            Assert.Matches(@"\] Shop supplies\n", screen);
            Assert.Contains("Bolts | ✓", screen);
        }

        /// <summary>Sync stores the categories, their items and prices; offline they are read
        /// back from SQLite, and an item tapped offline is offered to the queue.</summary>
        [Fact]
        public void FavouritesSyncAndReadBackOffline()
        {
            var screen = Tap(SignIn("buyer"), "Favorites");
            Assert.Contains("My picks | Not Synced", screen);
            screen = Bar(screen, "Sync");
            Assert.Contains("toast: Successfully synced favorites.", screen);
            Assert.Contains("My picks | Synced", screen);
            // A company category of the customer's admin.
            Assert.Contains("Electrical rough-in | Synced", screen);

            screen = Tap(OfflineTo("Favorites"), "My picks");
            Assert.Contains("(FavoritePage)", screen);
            // $3.25 less ACME01's 5%, down to its quantity break.
            Assert.Contains("Safety glasses, clear lens | Item # SG-CLR | $2.66 - $3.09", screen);
            Assert.Contains("Enter Quantity", Tap(screen, "Item # SG-CLR"));
        }

        /// <summary>Create (a blank name first), rename and delete wish lists, then sync them
        /// and read them back offline.</summary>
        [Fact]
        public void WishListsAreManagedAndSynced()
        {
            var screen = Tap(SignIn("rep"), "Wish Lists");
            Assert.Contains("No Wish Lists Found!", screen);
            foreach (var name in new[] { "Tool crib", "Van shelving" })
            {
                screen = Bar(screen, "New");
                if (name == "Tool crib")
                    Assert.Contains("toast: This field is required", Tap(screen, "CREATE"));
                Type(screen, "Wish List Name", name);
                screen = Tap(screen, "CREATE");
            }
            Assert.Contains("Tool crib | " + Today + " | Not Synced", screen);

            screen = Tap(screen, "Van shelving", 2);
            Type(screen, "Wish List Name", "Van racks 1/2");
            screen = Tap(Tap(screen, "SAVE"), "Tool crib", 1);
            Assert.Contains("Are you sure you want to delete the Wish List 'Tool crib'?", screen);
            screen = Do("answer Yes");
            Assert.DoesNotContain("Tool crib", screen);

            screen = Bar(screen, "Sync");
            Assert.Contains("toast: Successfully synced wish lists.", screen);
            Assert.Contains("Van racks 1/2 | " + Today + " | Synced", screen);

            screen = OfflineTo("Wish Lists");
            Assert.Contains("Van racks", screen);
            Assert.DoesNotContain("Van shelving", screen);
        }

        /// <summary>One wish list: stock and non-stock items, a quantity and a note, save,
        /// delete, a quote request and the priced items into the cart.</summary>
        [Fact]
        public void OneWishListIsEditedQuotedAndAddedToTheCart()
        {
            var screen = Tap(Tap(SignIn("buyer"), "Wish Lists"), "Spring restock");
            // 10 at the break of 10: $12.50 less ACME01's 5%.
            Assert.Contains("GL-NIT-L | 10 | $11.88", screen);
            screen = Bar(screen, "New");
            Type(screen, "Keyword/Part Number", "GV-1");
            screen = Tap(screen, "button: Go");
            Assert.Contains("GV-1 | 1 | $26.03", screen);

            Bar(screen, "Menu");
            screen = Do("answer Add Non Stock Item");
            Type(screen, "entry \"Part Number\"", "Pegboard 4x8");
            Type(screen, "entry \"Quantity\"", "3");
            Type(screen, "entry \"Description\"", "white");
            screen = Tap(screen, "ADD");
            Assert.Contains("Pegboard 4x8 | white | 3 | No Price", screen);

            screen = Tap(screen, "GL-NIT-L |", 2);
            Type(screen, "Item Quantity", "12");
            screen = Tap(Tap(screen, "SET"), "GL-NIT-L |", 1);
            Type(screen, "entry \"Note\"", "size large");
            screen = Tap(Tap(screen, "SET"), "Save Changes");
            Assert.Contains("toast: Wish List Saved", screen);
            Assert.Contains("GL-NIT-L | size large | 12", screen);
            // 12 x 11.88 + 26.03; the non-stock item has no price.
            Assert.Contains("Total:\n$168.59", screen);
            screen = Tap(screen, "GV-1 |");
            Assert.Contains("button: Add Selected To Cart", screen);
            Tap(screen, "GV-1 |", 4);
            screen = Do("answer Yes");
            Assert.DoesNotContain("GV-1", screen);
            Assert.Contains("Total:\n$142.56", screen);
            Assert.Contains("button: Add To Cart", screen);

            Bar(screen, "Menu");
            screen = Do("answer Request Quote");
            Type(screen, "Quote Note", "before spring");
            screen = Tap(screen, "PROCEED");
            Assert.Contains("This wish list was submitted for a quote on: " + DateTime.Now.ToShortDateString(), screen);
            Assert.Contains("12 x GL-NIT-L - size large; 3 x Pegboard 4x8 (non-stock) - white\\nNote: before spring", store.Get("/outbox"));

            screen = Tap(screen, "button: Add To Cart");
            Assert.Contains("Can't Add All", screen);
            Assert.Contains("toast: Items have been added to your cart", Tap(screen, "ADD 1/2"));
        }

        /// <summary>"Add to..." Wish List from a product, into a new list made for it.</summary>
        [Fact]
        public void AProductGoesIntoANewWishList()
        {
            SignIn("buyer");
            var screen = Product("gloves", "GL-NIT-L");
            Type(screen, "entry \"\"", "3");
            Tap(screen, "Add to...");
            screen = Do("answer Wish List");
            Assert.Contains("Spring restock", screen);
            screen = Tap(screen, "NEW");
            Type(screen, "Wish List Name", "Site trailer");
            screen = Tap(screen, "CREATE");
            Assert.Contains("Wish List 'Site trailer' added", screen);
            screen = Tap(Tap(screen, "VIEW LISTS"), "Site trailer");
            Assert.Contains("GL-NIT-L | 3 | $14.20", screen);
            Assert.Contains("Total:\n$42.60", screen);
        }

        /// <summary>Sync stores the templates with their lines; offline they are read back.</summary>
        [Fact]
        public void OrderTemplatesSyncAndReadBackOffline()
        {
            var screen = Tap(SignIn("buyer"), "Order Templates");
            Assert.Contains("Weekly yard restock | [image angleDown.png] | Fasteners and gloves for the yard | Not Synced", screen);
            screen = Bar(screen, "Sync");
            Assert.Contains("toast: Successfully synced templates.", screen);
            Assert.Contains("Electrical rough-in kit | [image angleDown.png] | Synced", screen);

            screen = Tap(OfflineTo("Order Templates"), "Weekly yard restock");
            Assert.Contains("(OrderTemplateDetailPage)", screen);
            // 200 at the break of 100: $0.36 less 5%.
            Assert.Matches(@"HB-38-2 \| Hex bolt 3/8-16 x 2 in, zinc \| .*entry """": 200 .*\| \$0\.34 \| EA", screen);
            Assert.Contains("GL-NIT-L | Nitrile gloves, large (box of 100)", screen);
        }

        /// <summary>A template's lines at the quantities chosen (none at all first) go into
        /// the cart.</summary>
        [Fact]
        public void ATemplatesItemsGoIntoTheCart()
        {
            var screen = Tap(Tap(SignIn("buyer"), "Order Templates"), "Electrical rough-in kit");
            foreach (var part in new[] { "THHN-12-500", "NMB-142-250", "JB-4SQ", "BR-20-1P" })
                Do("type " + At(screen, "| " + part + " |", 2) + " 0");
            Assert.Contains("Cart quantity cannot be zero.", Tap(screen, "button: Add To Cart"));
            Do("answer Close");

            Do("type " + At(screen, "| JB-4SQ |", 2) + " 40");
            Assert.Contains("entry \"\": 39", Tap(screen, "| JB-4SQ |", 1));
            screen = Tap(screen, "button: Add To Cart");
            Assert.Contains("toast: Items Successfully Added to Cart.", screen);
            Assert.Matches(@"Part # JB-4SQ\n(.*\n){3}.*entry """": \d+", Bar(screen, "Cart"));
        }

        /// <summary>A template's quick checkout: the summary the store computes, then the order.</summary>
        [Fact]
        public void ATemplateIsCheckedOutQuickly()
        {
            var screen = Tap(Tap(SignIn("super"), "Order Templates"), "Service truck");
            screen = Tap(screen, "Quick Checkout");
            Assert.Contains("(OrderTemplateQuickCheckoutSummaryPage)", screen);
            // 12 x 10.49 + 6 x 6.21: BOLT02 has 8% off.
            Assert.Contains("Sub Total\n$163.14", screen);
            Type(screen, "Enter a PO #", "TRUCK-7");
            Assert.Matches(@"Cart number: \d+ has been submitted", Tap(screen, "Submit Order"));
            Assert.Contains("(OrderTemplateDetailPage)", Do("answer Close"));
        }

        /// <summary>Frequent purchases list what the customer ordered; one goes back into the cart.</summary>
        [Fact]
        public void AFrequentPurchaseIsReordered()
        {
            var screen = Tap(SignIn("buyer"), "Frequent Purchases");
            Assert.Contains("Hex bolt 3/8-16 x 2 in, zinc | Item # HB-38-2 | $0.29 - $0.40", screen);
            // Ordered by another customer only.
            Assert.DoesNotContain("CB-516-4", screen);
            screen = Tap(screen, "Item # HB-38-2", 1);
            Assert.Contains("## popup: AddedToCartView", screen);
            Assert.Contains("Part # HB-38-2", Tap(screen, "View Cart"));
        }

        /// <summary>A wish list name already taken, or left blank, is refused with the store's reason.</summary>
        [Fact]
        public void WishListNamesTakenOrBlankAreRefused()
        {
            var screen = Bar(Tap(SignIn("buyer"), "Wish Lists"), "New");
            Type(screen, "Wish List Name", "spring RESTOCK");
            Assert.Contains("Error creating your Wish List: / You already have a wish list named spring RESTOCK.", Tap(screen, "CREATE"));
            Do("answer Close");
            screen = Tap(Tap(screen, "CANCEL"), "hold: Rename");
            Do("type " + At(screen, "Wish List Name"));
            Assert.Contains("Error renaming your Wish List: / Please enter a name for the wish list.", Tap(screen, "SAVE"));
        }

        /// <summary>A part already in the wish list, or a favourites category name already taken,
        /// is refused.</summary>
        [Fact]
        public void AnItemOrCategoryAlreadyThereIsRefused()
        {
            var screen = Tap(SignIn("buyer"), "Frequent Purchases");
            var row = At(screen, "Item # GL-NIT-L");
            Assert.Contains("Failed to add item to wish list.", Tap(Do("tap " + (row + 3)), "Spring restock"));
            Tap(Do("answer Close"), "closeIcon2");

            screen = Do("tap " + (row + 2));
            Type(screen, "Category Name", "MY PICKS");
            Assert.Contains("There was an issue adding the new favorite category: / You already have a category named MY PICKS.", Tap(screen, "SAVE"));
        }

        /// <summary>A favourites category changed since the sync shows as out of sync with an offer
        /// to sync again, after which the offline copy holds only its items of now.</summary>
        [Fact]
        public void ChangedFavouritesAreOutOfSyncUntilSyncedAgain()
        {
            var account = SignIn("buyer");
            var screen = Tap(Bar(Tap(account, "Favorites"), "Sync"), "My picks | Synced");
            screen = Tap(Tap(screen, "Item # TM-25", 2), "My picks | ✓");
            Assert.Contains("toast: Favorites saved successfully!", Tap(screen, "SAVE"));
            Do("back");
            Do("back");
            screen = Tap(account, "Favorites");
            Assert.Contains("## alert: Out of Sync", screen);
            Assert.Contains("My picks | Out of Sync", screen);
            Assert.Contains("My picks | Synced", Do("answer Yes"));

            screen = Tap(OfflineTo("Favorites"), "My picks");
            Assert.Contains("Item # SG-CLR", screen);
            Assert.DoesNotContain("TM-25", screen);
        }

        /// <summary>A wish list changed before a sync is stored as it is then; one the device
        /// doesn't have shows as out of sync, with an offer to sync again.</summary>
        [Fact]
        public void WishListsAreOutOfSyncOnlyUntilSynced()
        {
            var screen = Bar(Tap(SignIn("super"), "Wish Lists"), "New");
            Type(screen, "Wish List Name", "Garage bins");
            screen = Bar(Tap(Bar(Tap(screen, "CREATE"), "Sync"), "Garage bins | " + Today + " | Synced"), "New");
            Type(screen, "Keyword/Part Number", "HB-12-3");
            Assert.Contains("HB-12-3 | 1 | $0.72", Tap(screen, "button: Go"));
            screen = Bar(Do("back"), "Sync");
            Assert.Contains("Garage bins | " + Today + " | Synced", screen);
            Assert.DoesNotContain("Out of Sync", screen);

            screen = Bar(screen, "New");
            Type(screen, "Wish List Name", "Porch");
            screen = Tap(screen, "CREATE");
            Assert.Contains("## alert: Out of Sync", screen);
            Assert.Contains("Porch | " + Today + " | Not Synced", screen);
            Assert.Contains("Porch | " + Today + " | Synced", Do("answer Yes"));
        }

        /// <summary>Quick checkout is offered only for a template that allows it, and a summary over
        /// the buyer's spending limit is cancelled with the store's reason.</summary>
        [Fact]
        public void QuickCheckoutOnlyWhereTheTemplateAndTheLimitAllow()
        {
            var screen = Tap(SignIn("buyer"), "Order Templates");
            Assert.DoesNotContain("Quick Checkout", Tap(screen, "Electrical rough-in kit"));
            screen = Tap(Do("back"), "Weekly yard restock");
            Do("type " + At(screen, "| FW-38 |", 2) + " 30");
            screen = Tap(screen, "Quick Checkout");
            Assert.Contains("This order is over your spending limit of $250.00 and needs approval.", screen);
            Assert.Contains("(OrderTemplateDetailPage)", Do("answer Close"));
        }
    }
}
