/*
 * UI tests that drive the app on a simulated phone through text commands such as tap, type, enter,
 * scroll, answer, say, scan and photo, and assert on the screen text each command returns. Each
 * test takes a new phone from the Store given to the constructor, and belongs to the "phone"
 * collection, so xUnit does not run these tests in parallel with each other. The helpers chain
 * together: Open starts the app and dismisses the first popup, Tap and Search feed the returned
 * screen into the next step, and Login signs in from the menu. Photo writes generated PNG files
 * into the phone's data directory for the part-request flows.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>Finding products: home, deep links, categories, search, results, voice,
    /// scanner, product detail, image, accessories, stock per branch, help finding a part.</summary>
    [Collection("phone")]
    public class ProductTests
    {
        /// <summary>
        /// The store every test gets its phone from, and whose outbox the mail assertions read.
        /// </summary>
        readonly Store store;

        public ProductTests(Store store) => this.store = store;

        /// <summary>Starts the app (with a deep link or none) and closes the "what's new" popup.</summary>
        static string Open(Phone.Phone phone, string link = null)
        {
            // Start's output must show the popup, so a change to the first-run popup fails every
            // test at this step; the screen returned by back is what callers continue from.
            Assert.Contains("## popup: NewFeaturesPopupView", phone.Start(link));
            return phone.Do("back");
        }

        /// <summary>
        /// Callers pass the screen returned by their previous command, so the text is looked up in
        /// what is currently shown.
        /// </summary>
        static string Tap(Phone.Phone phone, string screen, string text) => phone.Do("tap " + Store.N(screen, text));

        /// <summary>From home: the search bar opens the search page, where the query is entered.</summary>
        static string Search(Phone.Phone phone, string screen, string query)
        {
            // The search page must be open before its entry is used; checking it here makes a
            // failed tap fail at this step instead of later.
            screen = Tap(phone, screen, "entry \"Search\"");
            Assert.Contains("(SearchPage)", screen);
            // Unlike type, enter submits the query, which is why callers get a results page or a
            // detail page back.
            return phone.Do($"enter {Store.N(screen, "entry \"Search\"")} {query}");
        }

        static string Login(Phone.Phone phone, string user)
        {
            // The menu is opened first; the password follows the fixed pattern of the user name
            // followed by 123.
            var screen = Tap(phone, phone.Do("menu"), "| Login");
            phone.Do($"type {Store.N(screen, "Username")} {user}");
            phone.Do($"type {Store.N(screen, "Password")} {user}123");
            return Tap(phone, screen, "button: Sign In");
        }

        /// <summary>A PNG of the given size; noise does not compress, so a big one stays big.</summary>
        static string Photo(Phone.Phone phone, int width, int height, bool noise)
        {
            // A fixed seed makes the noisy image, and so its file size, the same on each run.
            var random = new Random(9);
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(SKColors.Orange);
                // noise is part of the outer loop condition, so with noise false no pixel is set
                // and the bitmap stays plain orange.
                for (var y = 0; noise && y < height; y++)
                    for (var x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, new SKColor((uint)random.Next() | 0xFF000000));
                // The file name carries the width, which the mail assertion for the 700-pixel
                // photo matches.
                var path = Path.Combine(phone.DataDir, $"part-{width}.png");
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(path, data.ToArray());
                return path;
            }
        }

        [Fact]
        public void HomeShowsCategoriesBannersRecentlyViewedAndTheSignInBanner()
        {
            using var phone = store.NewPhone();
            var screen = Open(phone);
            Assert.Contains("| Safety", screen);
            // "Deal of the week" is a part number banner: its one hit opens the detail.
            screen = Tap(phone, screen, "banners/deal.png");
            Assert.Contains("== Cordless drill/driver 20 V kit (SkuDetailPage)", screen);
            screen = phone.Do("back");
            Assert.Contains("Recently Viewed Items", screen);
            // The detail opened from the banner now shows up under Recently Viewed.
            Assert.Contains("| DR-20V | Cordless drill/driver 20 V kit | $149.00 / EA", screen);
            screen = Tap(phone, screen, "banners/tools.png");
            Assert.Contains("== Tools for every job (CategoriesPage)", screen);
            Assert.Contains("| Hand Tools", screen);
            // The sign-in banner leads to the login page; after going back, its close icon removes
            // the logged-out text from home.
            Assert.Contains("(LoginPage)", Tap(phone, phone.Do("back"), "You are currently logged out"));
            Assert.DoesNotContain("logged out", Tap(phone, phone.Do("back"), "closeIcon2.png"));
        }

        [Fact]
        public void DeepLinksOpenTheItemAndTheSearchTheyName()
        {
            using (var phone = store.NewPhone())
            {
                // The itemcode query opens that item directly; the regex that follows checks its
                // two quantity price breaks in order.
                var screen = Open(phone, "https://store.api.example/itemdetail?itemcode=TM-25");
                Assert.Contains("== Tape measure 25 ft (SkuDetailPage)", screen);
                Assert.Matches(@"1 - 5\n\$12\.49\n6\+\n\$10\.99", screen);
            }
            using (var phone = store.NewPhone())
            {
                // referTo holds a percent-encoded search path, and it must end on the results page
                // for that keyword.
                var screen = Open(phone, "https://store.api.example/mobile/_app?referTo=%2Fproducts%2Fsearch%3Fkeyword%3Dvalve");
                Assert.Contains("== valve (SearchResultsPage)", screen);
                Assert.Contains("2 Results", screen);
            }
            using (var phone = store.NewPhone())
            {
                // Both words are searched, and their one result opens at once.
                var screen = Open(phone, "https://store.api.example/products/search/copper%20pipe");
                Assert.Contains("== Copper pipe type L 3/4 in x 10 ft (SkuDetailPage)", screen);
            }
        }

        [Fact]
        public void CategoriesLeadDownToTheirItems()
        {
            using var phone = store.NewPhone();
            var screen = Tap(phone, Open(phone), "| Plumbing");
            Assert.Contains("== Plumbing (CategoriesPage)", screen);
            Assert.Contains("| Pipe & Fittings", screen);
            // Valves opens a results page, not another category level, and items from sibling
            // categories such as PVC must not be listed.
            screen = Tap(phone, screen, "| Valves");
            Assert.Contains("== Valves (SearchResultsPage)", screen);
            Assert.Contains("Item # BV-34 | $16.90 - $18.60", screen);
            Assert.Contains("Item # GV-1 | $27.40 / EA", screen);
            Assert.DoesNotContain("PVC", screen);
        }

        [Fact]
        public void SearchSuggestsItemsCategoriesAndKeepsRecentSearches()
        {
            using var phone = store.NewPhone();
            var screen = Tap(phone, Open(phone), "entry \"Search\"");
            phone.Do($"type {Store.N(screen, "entry \"Search\"")} washer");
            // Suggestions come after the page's half-second debounce.
            screen = phone.Do("wait 1");
            // (.*\n)* lets other item suggestions sit between the Items heading and this row.
            Assert.Matches(@"Items\n(.*\n)*\[\d+\] FW-38 / Flat washer 3/8 in, zinc \(box of 100\)\n", screen);
            Assert.Matches(@"Categories\n\[\d+\] Nuts & Washers\n", screen);
            // An item suggestion has one hit and opens the detail.
            Assert.Contains("== Flat washer 3/8 in, zinc (box of 100) (SkuDetailPage)", Tap(phone, screen, "FW-38 / Flat washer"));
            screen = phone.Do("back");
            // A typed search stays on the list; the category "Nuts & Washers" counts as text too.
            Assert.Contains("3 Results", phone.Do($"enter {Store.N(screen, "entry \"Search\"")} washer"));
            screen = phone.Do("back");
            // Going back lists the earlier query as a recent search, after the clear icon; each
            // has its own tap number.
            Assert.Matches(@"\[\d+\] \[image closeIcon2.png\]\n\[\d+\] washer\n", screen);
            // The number is read with a regex that requires the row's whole text to be the query,
            // followed by a line break.
            screen = phone.Do("tap " + Regex.Match(screen, @"\[(\d+)\] washer\n").Groups[1].Value);
            Assert.Contains("== washer (SearchResultsPage)", screen);
            // Tapping the clear icon empties the recent searches, which removes the icon as well.
            Assert.DoesNotContain("closeIcon2.png", Tap(phone, phone.Do("back"), "closeIcon2.png"));
        }

        [Fact]
        public void ResultsFilterByStockAndSortByPrice()
        {
            using var phone = store.NewPhone();
            var screen = Search(phone, Open(phone), "copper");
            Assert.Contains("4 Results", screen);
            screen = Tap(phone, screen, "Filter");
            // Turning the switch on removes UF-122-100, leaving three of the four results.
            screen = phone.Do("toggle " + Store.N(screen, "switch: off"));
            screen = phone.Do($"pick {Store.N(screen, "picker")} Price: High-Low");
            screen = Tap(phone, screen, "button: Apply");
            Assert.DoesNotContain("UF-122-100", screen);
            // The regex fixes the order; under High-Low the item a guest sees no price for comes
            // last.
            Assert.Matches(@"3 Results\n(.*\n)*.*Item # NMB-142-250(.*\n)*.*Item # THHN-12-500(.*\n)*.*Item # CU-L-34-10 \| Please log in for pricing", screen);
        }

        [Fact]
        public void VoiceSearchRunsWhatWasSaid()
        {
            using var phone = store.NewPhone();
            // There are two permission prompts, speech and then microphone, and each must be
            // allowed before listening starts.
            Assert.Contains("use the speech?", Tap(phone, Open(phone), "icon_speech.png"));
            Assert.Contains("use the microphone?", phone.Do("answer allow"));
            Assert.Contains("## microphone: listening", phone.Do("answer allow"));
            // The spoken words become the search query, and the two hits keep the results page
            // open.
            var screen = phone.Do("say drill");
            Assert.Contains("== drill (SearchResultsPage)", screen);
            Assert.Matches(@"2 Results\n(.*\n)*.*Item # DB-SET(.*\n)*.*Item # DR-20V", screen);
        }

        [Fact]
        public void ScanningAPartNumberOpensTheItem()
        {
            using var phone = store.NewPhone();
            // The camera permission must be allowed before the scanner starts.
            Assert.Contains("use the camera?", Tap(phone, Open(phone), "barcode.png"));
            Assert.Contains("[camera scanner: scanning", phone.Do("answer allow"));
            // A scanned part number with a single match goes straight to its detail.
            Assert.Contains("== Ball valve 3/4 in sweat, brass (SkuDetailPage)", phone.Do("scan BV-34"));
        }

        [Fact]
        public void DetailShowsTheUsersPricesAndTheItemsSpecs()
        {
            using var phone = store.NewPhone();
            Open(phone);
            // Signs in before searching, so the results row already carries the customer's prices
            // and the purchase mark.
            var screen = Search(phone, Login(phone, "buyer"), "HB-38-2");
            // ACME01 has 5% off, and it bought the bolt before.
            Assert.Contains("Item # HB-38-2 | $0.29 - $0.40 | In Stock | Purchased", screen);
            screen = Tap(phone, screen, "Item # HB-38-2");
            Assert.Contains("== Hex bolt 3/8-16 x 2 in, zinc (SkuDetailPage)", screen);
            Assert.Contains("Prev. Purchase", screen);
            // Three quantity breaks; the lowest, for 500 and more, is the low end of the range in
            // the results row ($0.29).
            Assert.Matches(@"1 - 99\n\$0\.40\n100 - 499\n\$0\.34\n500\+\n\$0\.29", screen);
            Assert.Contains("button: Add to...", screen);
            Assert.Matches(@"Item Specifications\nBrand\nIronclad\nMaterial\nSteel\nSize\n3/8 in\nFinish\nZinc\nItem Weight\n0.06 lbs per EA", screen);
        }

        [Fact]
        public void TheSwipedPictureOpensLarge()
        {
            using var phone = store.NewPhone();
            var screen = Open(phone, "https://store.api.example/itemdetail?itemcode=DR-20V");
            // The number of the left arrow is read from the screen; one tap moves the picture
            // carousel to the second of three.
            screen = phone.Do("tap " + Regex.Match(screen, @"\[(\d+)\] left").Groups[1].Value);
            Assert.Contains("(card 2 of 3)", screen);
            // Tapping the shown picture opens its full URL on a page of its own.
            Assert.Contains("(ExpandedImagePage) == [back] [menu]\n[image https://store.api.example/images/items/dr-20v-2.png]", Tap(phone, screen, "items/dr-20v-2.png"));
        }

        [Fact]
        public void AccessoriesListTheItemsThatGoWithIt()
        {
            using var phone = store.NewPhone();
            var screen = Open(phone, "https://store.api.example/itemdetail?itemcode=DR-20V");
            // A guest sees the stock as text only, not per branch.
            Assert.Contains("Availability\n31 in stock\n", screen);
            // The button is matched as spelled in the app.
            screen = Tap(phone, screen, "View Accesory Items");
            Assert.Contains("| Battery 20 V 4.0 Ah | Item # BAT-20V | $79.00 / EA", screen);
            Assert.Contains("| Drill bit set, 21 pieces | Item # DB-SET | $24.99 / EA", screen);
            // Exactly two items, so any extra accessory would fail the count.
            Assert.Equal(2, Regex.Matches(screen, "Item # ").Count);
        }

        [Fact]
        public void StockIsShownPerBranch()
        {
            using var phone = store.NewPhone();
            Open(phone);
            var screen = Tap(phone, Search(phone, Login(phone, "buyer"), "DR-20V"), "Item # DR-20V");
            // Signed in, the stock is listed per branch, in the order checked here.
            Assert.Contains("Availability\nPortland Main - 14 in stock\nGresham East - 5 in stock\nSeattle - 9 in stock\nBoise - 3 in stock\n", screen);
            screen = Tap(phone, screen, "View All");
            Assert.Contains("== Item Inventory: DR-20V (InventoryDetailPage)", screen);
            // View All repeats each branch with the quantity and unit placed before the branch
            // name.
            Assert.Contains("14/EA in stock\nPortland Main\n5/EA in stock\nGresham East\n9/EA in stock\nSeattle\n3/EA in stock\nBoise", screen);
        }

        [Fact]
        public void NoHitsLeadToAHelpRequestWithAPhoto()
        {
            using var phone = store.NewPhone();
            var screen = Search(phone, Open(phone), "widget");
            Assert.Contains("No items found", screen);
            screen = Tap(phone, screen, "Need Help Finding Part?");
            // The query that found nothing is carried into the description field.
            Assert.Contains("entry \"Brand/Model/Description\": widget", screen);
            phone.Do($"type {Store.N(screen, "\"First\"")} Robin");
            phone.Do($"type {Store.N(screen, "\"Last\"")} Park");
            phone.Do($"type {Store.N(screen, "example@domain.com")} robin@example");
            Assert.Contains("## camera open", Tap(phone, screen, "button: Camera"));
            // A small plain photo, whose size is expected unchanged both on the form and in the
            // mail.
            var photo = Photo(phone, 64, 48, false);
            screen = phone.Do("photo " + photo);
            Assert.Contains($"[image {new FileInfo(photo).Length} bytes]", screen);
            // An address without a domain suffix is refused by a toast before anything is sent.
            Assert.Contains("toast: Valid email address is required", Tap(phone, screen, "button: Submit"));
            phone.Do($"type {Store.N(screen, "example@domain.com")} robin@example.com");
            Assert.Contains("## alert: Success!", Tap(phone, screen, "button: Submit"));
            Assert.Contains("(SearchPage)", phone.Do("answer Close"));
            // The mail body holds literal backslash-n sequences, hence the doubled backslashes;
            // the attachment is named as a jpg but must have exactly the PNG file's byte count.
            Assert.Matches($@"From: Robin Park <robin@example\.com>, phone \\nPart: widget\\nImage: FindItProduct-[^(]*\.jpg \({new FileInfo(photo).Length} bytes\)", store.Get("/outbox?to=orders@solri.example"));
        }

        [Fact]
        public void ScanOpensTheDetailForOneHitOnlyAndOrderListsNeedASignIn()
        {
            using var phone = store.NewPhone();
            Tap(phone, Open(phone), "barcode.png");
            phone.Do("answer allow");
            // An order list's QR code is ignored for a guest: the scanner goes on.
            Assert.Contains("[camera scanner: scanning", phone.Do("scan {\"Type\":0,\"Identifier\":\"1\",\"FriendlyName\":\"Yard\"}"));
            // Type 1 with an identifier runs a search; two hits keep it on the results page
            // instead of opening a detail.
            Assert.Contains("== HB (SearchResultsPage) == [back] [menu]\ntoolbar: [1] Cart  [2] Search\n2 Results", phone.Do("scan {\"Type\":1,\"Identifier\":\"HB\"}"));
        }

        [Fact]
        public void AFacetNarrowsTheResultsAndClearAllUndoesIt()
        {
            using var phone = store.NewPhone();
            var screen = Search(phone, Open(phone), "steel");
            Assert.Contains("11 Results", screen);
            // Opens the filter page and then the Brand attribute, whose values show their hit
            // counts.
            screen = Tap(phone, Tap(phone, screen, "Filter"), "Brand |");
            screen = Tap(phone, screen, "Fastline (2)");
            Assert.Contains("Fastline (2) | ✓", screen);
            // One attribute at a time: a second one is refused.
            screen = Tap(phone, Tap(phone, screen, "Material |"), "Steel (");
            Assert.Contains("You have selected filters for another attribute (Brand)", screen);
            // Closing the refusal keeps only the first facet, which alone narrows eleven results
            // to two.
            screen = Tap(phone, phone.Do("answer Close"), "button: Apply");
            Assert.Matches(@"2 Results\n(.*\n)*.*Item # DS-8-125(.*\n)*.*Item # WS-10-3", screen);
            // CLEAR ALL removes the facet and restores all eleven results.
            screen = Tap(phone, Tap(phone, screen, "Filter"), "CLEAR ALL");
            Assert.Contains("11 Results", screen);
        }

        [Fact]
        public void PagingLoadsEveryPageToTheEnd()
        {
            using var phone = store.NewPhone();
            var screens = Search(phone, Open(phone), "in");
            Assert.Contains("25 Results", screens);
            // Pages 1 and 2 (12 each) come at once; the last row in view fetches page 3.
            Assert.Contains("(4 more rows: scroll)", screens);
            var next = phone.Do("scroll");
            // After the first scroll one row is left: 12 + 12 + 1 = 25, so page 3 holds a single
            // item.
            Assert.Contains("(1 more rows: scroll)", next);
            screens += next;
            next = phone.Do("scroll");
            // Reaching the end shows the toast exactly once.
            Assert.Single(Regex.Matches(next, "toast: End of Results"));
            screens += next;
            // The screens are concatenated and the item numbers deduplicated, so rows seen on more
            // than one screen count once; all 25 must be there.
            Assert.Equal(25, Regex.Matches(screens, @"Item # ([A-Z0-9-]+)").Select(m => m.Groups[1].Value).Distinct().Count());
            // A further scroll past the end must not raise the toast again.
            Assert.DoesNotContain("toast: End of Results", phone.Do("scroll"));
        }

        [Fact]
        public void VoiceSearchThatHearsNothingOrIsDeniedSaysSo()
        {
            using var phone = store.NewPhone();
            var home = Open(phone);
            Tap(phone, home, "icon_speech.png");
            // Denying both prompts ends at the access-denied message, which offers a way into the
            // app settings.
            phone.Do("answer deny");
            Assert.Contains("Speech Recognition access denied", phone.Do("answer deny"));
            Assert.Contains("opened: app settings", phone.Do("answer Settings"));
            // A second try with both prompts allowed; say with no words gives the nothing-heard
            // alert, and closing it returns home.
            Tap(phone, home, "icon_speech.png");
            phone.Do("answer allow");
            phone.Do("answer allow");
            Assert.Contains("We couldn't hear anything.", phone.Do("say"));
            Assert.Contains("(HomePage)", phone.Do("answer Close"));
        }

        [Fact]
        public void ASignedInUsersPhotoAloneIsSentShrunkBelowOneMegabyte()
        {
            using var phone = store.NewPhone();
            Open(phone);
            Login(phone, "retail");
            var screen = Tap(phone, phone.Do("menu"), "| Find Part");
            // Signed in, the form's email comes from the account; the mail later also carries the
            // account's name and phone.
            Assert.Contains("example@domain.com\": robin.diaz@mail.example", screen);
            Tap(phone, screen, "button: Select Image");
            // The noise keeps the PNG above 1 MiB (1048576 bytes), as the next assertion requires,
            // so the app has to shrink it.
            var photo = Photo(phone, 700, 500, true);
            Assert.True(new FileInfo(photo).Length > 1048576);
            Assert.Contains("## alert: Success!", Tap(phone, phone.Do("photo " + photo), "button: Submit"));
            var mail = Regex.Match(store.Get("/outbox?to=orders@solri.example"), @"Robin Diaz <robin.diaz@mail.example>, phone \(503\) 555-0300\\nPart: \\nImage: part-700\.png \((\d+) bytes\)");
            // The sent size must lie between 1 byte and 1 MiB, so an empty attachment fails as
            // well.
            Assert.InRange(long.Parse(mail.Groups[1].Value), 1, 1048576);

            // Over a megabyte of bytes that are no image: nothing to shrink, so no image is sent.
            phone.Do("answer Close");
            screen = Tap(phone, phone.Do("menu"), "| Find Part");
            Tap(phone, screen, "button: Select Image");
            var noImage = Path.Combine(phone.DataDir, "part.jpg");
            File.WriteAllBytes(noImage, new byte[1500000]);
            phone.Do("photo " + noImage);
            Assert.Contains("warning: the image failed to load: the data is no image", phone.Log);
            // Besides the warning, the log must hold no null-reference message from the failed
            // load.
            Assert.DoesNotContain(phone.Log, l => l.Contains("Object reference"));
        }
    }
}
