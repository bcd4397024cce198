using SolriDex.Helpers;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>The cart and checkout jobs on the phone against the store's server.</summary>
    [Collection("phone")]
    public class CartTests
    {
        readonly Store store;

        public CartTests(Store store)
        {
            this.store = store;
        }

        static string Tap(Phone.Phone phone, string screen, string text) => phone.Do("tap " + Store.N(screen, text));

        /// <summary>The [N] of the first actionable line holding text after the line holding anchor.</summary>
        static string After(string screen, string anchor, string text) => Store.N(screen.Substring(screen.IndexOf(anchor)), text);

        static string Type(Phone.Phone phone, string screen, string field, string text, string command = "type") =>
            phone.Do(command + " " + Store.N(screen, "entry \"" + field + "\"") + " " + text);

        /// <summary>Home, then the results of a search for text.</summary>
        static string Search(Phone.Phone phone, string text)
        {
            var screen = phone.Start();
            if (screen.Contains("## popup"))
                screen = phone.Do("back");
            screen = Type(phone, screen, "Search", text, "enter");
            return Type(phone, screen, "Search", text, "enter");
        }

        /// <summary>Signs in from the menu and empties the user's cart, which other tests may have filled;
        /// back on Home.</summary>
        static string Login(Phone.Phone phone, string user)
        {
            var screen = phone.Start();
            if (screen.Contains("## popup"))
                phone.Do("back");
            screen = Tap(phone, phone.Do("menu"), "Login");
            screen = Type(phone, screen, "Username/Email Address", user);
            screen = Type(phone, screen, "Password", user + "123");
            screen = Tap(phone, Tap(phone, screen, "Sign In"), "Cart");
            if (!screen.Contains("No Items In Cart"))
            {
                phone.Do("tap " + Store.N(screen, "Menu"));
                phone.Do("answer Clear Cart");
                screen = phone.Do("answer Yes");
            }
            Assert.Contains("No Items In Cart", screen);
            return phone.Do("back");
        }

        /// <summary>From a list (the purchase multiple), from the added-to-cart suggestions and from the
        /// detail page, where a quantity off the multiple is refused; the toolbar badge counts the lines.</summary>
        [Fact]
        public void AddsFromListsSuggestionsAndDetail()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Search(phone, "bolt");
                screen = phone.Do("tap " + After(screen, "Item # HB-38-2", "hold: Add To Cart"));
                Assert.Contains("You might also be interested in...", screen);
                Assert.Contains("Cart (1)", screen);
                screen = Tap(phone, Tap(phone, screen, "Item #: HN-38"), "Add to Cart");
                Assert.Contains("Item Added To Cart!", screen);
                Assert.Contains("Cart (2)", screen);

                screen = phone.Do("back");
                screen = phone.Do("back");
                screen = Tap(phone, screen, "Item # CB-516-4");
                screen = Tap(phone, phone.Do("type " + Store.N(screen, "entry \"\"") + " 30"), "Add to Cart");
                Assert.Contains("CB-516-4 is sold in multiples of 25.", screen);
                screen = Tap(phone, screen, "Close");
                screen = Tap(phone, phone.Do("type " + Store.N(screen, "entry \"\"") + " 50"), "Add to Cart");
                Assert.Contains("Cart (3)", screen);

                screen = Tap(phone, screen, "View Cart");
                Assert.Contains("(CartPage)", screen);
                // 1 x 0.42 + 1 x 0.08 + 50 x 0.55
                Assert.Contains("Subtotal\n$28.00", screen);

                // A store that turns the popup off: a toast, and the badge still counts the line.
                phone.Run(() =>
                {
                    var settings = StorageHelper.GetSiteSettings();
                    settings.DisableAddToCartPopUp = true;
                    StorageHelper.SetSiteSettings(settings);
                });
                phone.Do("back");
                screen = phone.Do("tap " + After(phone.Do("back"), "Item # HB-12-3", "hold: Add To Cart"));
                Assert.Contains("toast: Successfully added to cart", phone.Log);
                Assert.Contains("Cart (4)", screen);
                Assert.Contains(phone.Log, l => l.StartsWith("analytics: Add_To_Cart") && l.Contains("HB-12-3"));
            }
        }

        /// <summary>Quantities (a price break), a line note, saving, deleting a line, the minimum order
        /// the cart checks before checkout, and clearing the cart.</summary>
        [Fact]
        public void EditsTheCart()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Search(phone, "hex");
                screen = Tap(phone, phone.Do("tap " + After(screen, "Item # HB-38-2", "hold: Add To Cart")), "Keep Shopping");
                screen = Tap(phone, phone.Do("tap " + After(screen, "Item # HN-38", "hold: Add To Cart")), "View Cart");
                Assert.Contains("Subtotal\n$0.50", screen);

                screen = phone.Do("type " + After(screen, "Part # HB-38-2", "entry") + " 150");
                Assert.Contains("You have unsaved changes.", screen);
                screen = phone.Do("tap " + After(screen, "Part # HN-38", "Note"));
                screen = Tap(phone, Type(phone, screen, "Item Note...", "for the yard"), "SAVE");
                screen = Tap(phone, screen, "Save");
                Assert.Contains("toast: Successfully updated cart", phone.Log);
                // 150 bolts at the 100+ break of 0.36, 1 nut at 0.08
                Assert.Contains("$0.36 / EA", screen);
                Assert.Contains("Subtotal\n$54.08", screen);

                screen = phone.Do("type " + After(screen, "Part # HB-38-2", "entry") + " 0");
                screen = phone.Do("tap " + After(screen, "Part # HB-38-2", "button: X"));
                Assert.Contains("Are you sure you want to delete this item from your cart?", screen);
                screen = phone.Do("answer Delete");
                Assert.DoesNotContain("HB-38-2", screen);
                Assert.Contains("Subtotal\n$0.08", screen);
                screen = Tap(phone, screen, "Checkout");
                Assert.Contains("Minimum order is $5.00. Add items to the cart to proceed.", screen);

                Tap(phone, phone.Do("answer Close"), "Menu");
                phone.Do("answer Clear Cart");
                screen = phone.Do("answer Yes");
                Assert.Contains("No Items In Cart", screen);
            }
        }

        /// <summary>Search for text, add the first result from the list and open the cart.</summary>
        static string CartWith(Phone.Phone phone, string search)
        {
            var screen = Search(phone, search);
            return Tap(phone, Tap(phone, screen, "hold: Add To Cart"), "View Cart");
        }

        /// <summary>Unknown, expired and too-small-order coupons are refused with the server's reason;
        /// a usable one takes its value off the total, and removing it takes it off the order too.</summary>
        [Fact]
        public void AppliesAndRemovesACoupon()
        {
            using (var phone = store.NewPhone())
            {
                var screen = CartWith(phone, "safety glasses");
                Assert.Contains("Subtotal\n$39.00", screen);
                screen = Tap(phone, screen, "Add Coupon");
                screen = Type(phone, screen, "Enter a coupon code...", "bogus", "enter");
                Assert.Contains("Coupon BOGUS was not found.", screen);
                screen = Type(phone, screen, "Enter a coupon code...", "spring", "enter");
                Assert.Contains("Coupon SPRING expired on", screen);
                screen = Type(phone, screen, "Enter a coupon code...", "save10", "enter");
                Assert.Contains("Coupon SAVE10 needs an order of at least $50.00.", screen);
                screen = Type(phone, screen, "Enter a coupon code...", "take5", "enter");
                Assert.Contains("Coupon Applied", screen);
                Assert.Contains("Coupon\n$5.00", screen);
                Assert.Contains("Estimated Total\n$34.00", screen);

                screen = Tap(phone, screen, "Remove Coupon: TAKE5");
                Assert.Contains("Estimated Total\n$39.00", screen);
                screen = Tap(phone, screen, "Checkout");
                Assert.Contains("(CheckoutPage)", screen);
                Assert.DoesNotContain("Coupon", screen);
            }
        }

        /// <summary>The shipping options for a postal code, priced from the cart's weight, and the chosen
        /// one in the cart's totals.</summary>
        [Fact]
        public void EstimatesShipping()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Tap(phone, CartWith(phone, "safety glasses"), "Estimate Shipping");
                Assert.Contains("1.2 lbs", screen);
                screen = Type(phone, screen, "Enter Your Zip Code...", "98101", "enter");
                // 9.50 + 0.45 a pound for 12 x 0.1 lb
                Assert.Contains("UPS Ground: $10.04 | UPS Next Day Air: $30.50 | Our truck delivery: $25.00 | Customer pickup", screen);
                screen = phone.Do("pick " + Store.N(screen, "picker") + " UPS Ground");
                screen = Tap(phone, screen, "OK");
                Assert.Contains("Estimated Shipping\n$10.04", screen);
                Assert.Contains("Estimated Total\n$49.04", screen);
            }
        }

        /// <summary>Types text into the entry under the label.</summary>
        static string Fill(Phone.Phone phone, string screen, string label, string text) =>
            phone.Do("type " + After(screen, "\n" + label + "\n", "entry") + " " + text);

        /// <summary>As a guest: a typed ship-to address (the name left out at first), UPS Ground, a card
        /// the server declines, then one it takes; the totals taxed by the address's state.</summary>
        [Fact]
        public void ChecksOutAsAGuestWithACard()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Tap(phone, CartWith(phone, "safety glasses"), "Checkout");
                screen = Fill(phone, screen, "Address Line 1", "1500 4th Ave");
                screen = Fill(phone, screen, "City", "Seattle");
                screen = phone.Do("pick " + Store.N(screen, "Alaska") + " Washington");
                screen = Fill(phone, screen, "ZIP code", "98101");
                screen = Tap(phone, screen, "Continue");
                Assert.Contains("toast: Name is required", phone.Log);
                screen = Tap(phone, Fill(phone, screen, "Name", "Sam Rivera"), "Continue");

                screen = Type(phone, screen, "Enter your Email Address", "sam.rivera@mail.example");
                screen = phone.Do("pick " + Store.N(screen, "UPS Ground") + " UPS Ground");
                screen = phone.Do("pick " + After(screen, "Payment Method", "picker") + " Credit card");
                screen = phone.Do("pick " + Store.N(screen, "Visa") + " Visa");
                screen = Type(phone, screen, "xxxx-xxxx-xxxx-xxxx", "4000 0000 0000 0002");
                screen = phone.Do("pick " + Store.N(screen, "Jan (01)") + " Dec (12)");
                var year = (System.DateTime.Today.Year + 2).ToString();
                screen = phone.Do("pick " + Store.N(screen, year) + " " + year);
                screen = Type(phone, screen, "xxx", "123");
                screen = phone.Do("tap " + After(screen, "Billing Address", "(tap area)"));
                screen = Tap(phone, Tap(phone, screen, "SAVE"), "Continue");
                Assert.Contains("Sam Rivera\n1500 4th Ave\nSeattle WA, 98101", screen);
                // 39.00 + 10.04 shipping, and Washington's 10.1% on both
                Assert.Contains("Estimated Tax\n$4.95", screen);
                Assert.Contains("Estimated Total\n$53.99", screen);
                screen = Tap(phone, screen, "Submit");
                Assert.Contains("The card was declined.", screen);

                screen = Tap(phone, Tap(phone, phone.Do("answer Close"), "Billing"), "Edit");
                screen = Type(phone, screen, "xxxx-xxxx-xxxx-xxxx", "4111 1111 1111 1111");
                screen = Tap(phone, Tap(phone, Tap(phone, screen, "SAVE"), "Continue"), "Submit");
                Assert.Contains("Your order is complete!", screen);
                Assert.Contains("Thank you for your order SO-", store.Get("/outbox?to=sam.rivera@mail.example"));
            }
        }

        /// <summary>With a pickup and a PO: an order over the buyer's $250 limit must be paid on account,
        /// needs the PO its customer requires, and goes to the chosen approver instead of being placed.</summary>
        [Fact]
        public void SubmitsAnOrderOverTheLimitForApproval()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Type(phone, Login(phone, "buyer"), "Search", "drill", "enter");
                screen = Tap(phone, Type(phone, screen, "Search", "drill", "enter"), "Item # DR-20V");
                screen = Tap(phone, phone.Do("type " + Store.N(screen, "entry \"\"") + " 2"), "Add to Cart");
                screen = Tap(phone, Tap(phone, screen, "View Cart"), "Checkout");
                Assert.Contains("Acme Builders - Yard / 8800 N Columbia Blvd / Portland OR, 97203", screen);
                Assert.Contains("This order is over your spending limit of $250.00 and needs approval.", Tap(phone, screen, "questionIconDanger"));

                screen = Tap(phone, phone.Do("answer Close"), "Continue");
                screen = phone.Do("pick " + Store.N(screen, "Customer pickup") + " Customer pickup");
                screen = phone.Do("pick " + Store.N(screen, "Gresham East") + " Gresham East");
                screen = phone.Do("pick " + After(screen, "Payment Method", "picker") + " Credit card");
                Assert.Contains("This purchase requires approval and must use the On Account payment method.", screen);
                screen = phone.Do("pick " + After(phone.Do("answer Close"), "Payment Method", "picker") + " On account");
                screen = Tap(phone, screen, "Continue");
                Assert.Contains("toast: Must enter a PO Number", phone.Log);
                screen = Tap(phone, Type(phone, screen, "Enter your PO", "PO-8812"), "Continue");
                Assert.Contains("PO-8812", screen);
                Assert.Contains("OnAccount", screen);

                screen = Tap(phone, Tap(phone, screen, "Submit"), "Pat Morgan");
                screen = Tap(phone, Type(phone, screen, "Comments...", "Riverside job"), "SUBMIT");
                Assert.Contains("Your order was sent to Pat Morgan for approval.", screen);
                Assert.Contains("Comments: Riverside job", store.Get("/outbox?to=pat.morgan@acme.example"));
            }
        }

        /// <summary>The cart's menu offers express checkout to a user whose defaults can place the order;
        /// only the PO is asked for, and the order ships to the default address on account.</summary>
        [Fact]
        public void ChecksOutExpressWithAPO()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Type(phone, Login(phone, "admin"), "Search", "gloves", "enter");
                screen = Tap(phone, Type(phone, screen, "Search", "gloves", "enter"), "hold: Add To Cart");
                Tap(phone, Tap(phone, screen, "View Cart"), "Menu");
                screen = Type(phone, phone.Do("answer Express Checkout"), "PO Number", "PO-9001");
                screen = Tap(phone, screen, "CONTINUE");
                Assert.Contains("(ExpressCheckoutPage)", screen);
                Assert.Contains("Acme Builders - Yard\n8800 N Columbia Blvd", screen);
                Assert.Contains("PO\nPO-9001\nPayment Method\nOnAccount", screen);
                Assert.Contains("Subtotal\n$14.20", screen);

                screen = Tap(phone, screen, "Submit");
                Assert.Contains("Your order is complete!", screen);
                // 14.20 and UPS Ground, the default ship method: 9.50 + 0.45 a pound for 1.6 lb
                Assert.Contains("(PO PO-9001), 1 lines, $24.42 before tax.", store.Get("/outbox?to=pat.morgan@acme.example"));
            }
        }
    }
}
