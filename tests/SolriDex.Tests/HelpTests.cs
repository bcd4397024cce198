/*
 * Drives the app's help and contact screens through a scripted phone against the store's test
 * server, checking both what the phone shows and what the server records. Each test gets its own
 * phone from the injected Store and disposes it at the end. Helpers open a menu page, poll the
 * rendered screen until some text appears, and poll the operator's JSON view of chats until a
 * condition holds, because chat and error-report traffic arrives on its own time. Chat tests play
 * the operator by posting to the server's operator endpoints, always in the same order: the
 * visitor's request, the room found by the visitor's name, the operator accepting, then messages
 * both ways. Other tests check the URIs handed to the system, branch distances from set
 * coordinates, the one-time tour across two phones sharing a data folder, and a single error
 * report for an unhandled exception.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>Help and contact: chat with an operator, contact us, branch locator,
    /// help and FAQ, web content from a banner, the "what's new" tour; 003's ChatService as the
    /// app uses it and 002's report of an unhandled exception.</summary>
    [Collection("phone")]
    public class HelpTests
    {
        /// <summary>
        /// Injected by xUnit into each test instance. It starts phones and reads from and posts to
        /// the store's server.
        /// </summary>
        readonly Store store;

        public HelpTests(Store store)
        {
            this.store = store;
        }

        /// <summary>A started phone on Home, the "what's new" popup closed, and the menu item opened.</summary>
        static string Open(Phone.Phone phone, string menuItem)
        {
            phone.Start();
            phone.Do("back");
            var screen = phone.Do("menu");
            // The "| " prefix makes the lookup hit the menu row for that label rather than other
            // text that merely contains it.
            return phone.Do("tap " + Store.N(screen, "| " + menuItem));
        }

        /// <summary>The screen once it holds text (chat callbacks come on their own time).</summary>
        static string Until(Phone.Phone phone, string text)
        {
            var screen = phone.Do("show");
            // Reads the screen once, then up to 40 more times with show, and stops when the text
            // appears. If the text never shows, the Assert.Contains below fails and reports the
            // last screen read.
            for (var i = 0; i < 40 && !screen.Contains(text); i++)
                screen = phone.Do("show");
            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>
        /// Takes the number from the first "[N] item" match. For example, a toolbar showing "[7]
        /// Chat (1)" with item "Chat" gives "7".
        /// </summary>
        static string Toolbar(string screen, string item) => Regex.Match(screen, @"\[(\d+)\] " + item).Groups[1].Value;

        /// <summary>The operator side's view of the chat the visitor named requested last.</summary>
        JObject Room(string visitor) =>
            JObject.Parse(store.Get("/operator/chats"))["Rooms"].Cast<JObject>().LastOrDefault(r => (string)r["RequestedBy"] == visitor);

        /// <summary>Waits for what the hub hears from the app (sent without an answer).</summary>
        static void Eventually(Func<bool> condition)
        {
            // Checks up to 50 times, 100 ms apart, which is about five seconds. It then asserts
            // once more, so a condition that turns true during the last sleep still passes.
            for (var i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>Online Chat from the menu, a request with the name and first message, accepted by operator Sam.</summary>
        (string Room, string Screen) StartChat(Phone.Phone phone, string visitor, string message)
        {
            // Chat callbacks come within milliseconds; the screen is read as soon as it is quiet.
            phone.Settle = TimeSpan.FromMilliseconds(100);
            // Open's screen is not used, because the chat form appears only after the page's own
            // callbacks; Until waits for it.
            Open(phone, "Online Chat");
            var screen = Until(phone, "Start Chat");
            phone.Do($"type {Store.N(screen, "John Doe")} {visitor}");
            // The message is sent with enter rather than type, which submits the form and sends
            // the chat request.
            phone.Do($"enter {Store.N(screen, "initial message")} {message}");
            Until(phone, "Connecting you to an operator...");
            // Room takes the last room requested under this name, so an earlier chat by the same
            // visitor on the shared server is not picked. If no room has the name, Room returns
            // null and the indexing throws.
            var room = (string)Room(visitor)["RoomId"];
            store.Post($"/operator/chats/{room}/accept?name=Sam");
            return (room, Until(phone, "Chatting with Sam"));
        }

        /// <summary>
        /// One full round trip: messages and typing flags both ways, hiding the chat with an unread
        /// badge, then ending it from the phone, checked on both the phone and the server.
        /// </summary>
        [Fact]
        public void ChatsWithAnOperator()
        {
            using (var phone = store.NewPhone())
            {
                var (room, screen) = StartChat(phone, "Dana", "Where is order 1001?");
                Assert.Contains("Where is order 1001? | Dana", screen);
                // The text is typed but not sent, so only the visitor-typing flag on the
                // operator's side can change.
                phone.Do($"type {Store.N(screen, "borderededitor")} It was due Monday");
                Eventually(() => (bool)Room("Dana")["VisitorTyping"]);
                phone.Do("tap " + Store.N(screen, "baseline_send_white"));
                store.Post($"/operator/chats/{room}/typing?on=true");
                // A single wait on the operator's typing notice also yields the screen that must
                // already show the visitor's sent message.
                Assert.Contains("It was due Monday | Dana", Until(phone, "Sam is typing..."));
                store.Post($"/operator/chats/{room}/send?text=It%20ships%20today");
                Until(phone, "It ships today | Sam");
                // This message is not checked on screen yet. The reopened chat and the operator's
                // transcript confirm it later.
                phone.Do($"enter {Store.N(screen, "borderededitor")} Thanks!");

                // Hidden, the chat is one toolbar item away, with a badge for each missed message.
                screen = phone.Do("tap " + Store.N(screen, "HIDE"));
                Assert.Contains("(HomePage)", screen);
                store.Post($"/operator/chats/{room}/send?text=Tracking%20is%201Z999");
                // The toolbar label's count reads 1 for the one message that arrived while the
                // chat was hidden.
                screen = Until(phone, "Chat (1)");
                Assert.Contains("toast: New message from Sam", phone.Log);
                screen = phone.Do("tap " + Toolbar(screen, "Chat"));
                // "." does not match a line break, so ".*\n.*" requires the visitor's last message
                // and the missed one on adjacent lines, in that order.
                Assert.Matches(@"Thanks! \| Dana.*\n.*Tracking is 1Z999 \| Sam", screen);
                // Filtered to the visitor's display name, the transcript must hold exactly these
                // three messages in order, which shows the message entered just before hiding was
                // delivered.
                Assert.Equal(new[] { "Where is order 1001?", "It was due Monday", "Thanks!" },
                    Room("Dana")["Messages"].Where(m => (string)m["DisplayName"] == "Dana").Select(m => (string)m["Message"]));

                screen = phone.Do("tap " + Store.N(screen, "closeIcon2.png"));
                Assert.Contains("Are you sure you want to end this chat session?", screen);
                phone.Do("answer Yes");
                // The server ends the room only after the confirmed close. Its last message is
                // then the note naming who ended it.
                Eventually(() => (string)Room("Dana")["Status"] == "Ended");
                Assert.Equal("Dana ended the chat.", (string)Room("Dana")["Messages"].Last["Message"]);
            }
        }

        /// <summary>No operators, then none accepting in the time allowed: the visitor is sent to Contact Us.</summary>
        [Fact]
        public void ChatWithoutOperatorsLeadsToContactUs()
        {
            using (var phone = store.NewPhone())
            {
                // The finally restores operator availability, because the server is shared with
                // the rest of the collection. Without it, a failed assertion here would leave chat
                // unavailable for later tests.
                try
                {
                    store.Post("/operator/available?on=false");
                    var screen = Open(phone, "Online Chat");
                    // Until waits for the Contact Us button, and the apology is checked on that
                    // same screen.
                    Assert.Contains("Sorry, no operators are available at the moment.", Until(phone, "button: Contact Us"));
                    store.Post("/operator/available?on=true");
                    // The page is not reopened. The test expects the open page to notice
                    // availability returning and show the form.
                    screen = Until(phone, "Start Chat");

                    phone.Do($"type {Store.N(screen, "John Doe")} Lee");
                    phone.Do($"enter {Store.N(screen, "initial message")} Need a quote");
                    Until(phone, "Connecting you to an operator...");
                    // The minute allowed runs out.
                    phone.Run(() => ((Timer)phone.CurrentPage.GetType().GetField("_PendingChatTimer", BindingFlags.NonPublic | BindingFlags.Instance)
                        .GetValue(phone.CurrentPage)).Change(0, Timeout.Infinite));
                    // The call above reads the page's private pending-chat timer by reflection and
                    // changes it to fire now and never repeat, on the UI thread. The timeout path
                    // then runs without waiting out the real interval.
                    screen = Until(phone, "All of our staff are currently unavailable.");
                    // The room must be ended on the server too, with a timeout note as its last
                    // message.
                    Eventually(() => (string)Room("Lee")["Status"] == "Ended");
                    Assert.Equal("The request timed out.", (string)Room("Lee")["Messages"].Last["Message"]);

                    screen = phone.Do("tap " + Store.N(screen, "Contact Us"));
                    Assert.Contains("(ContactUsPage)", screen);
                }
                finally
                {
                    // This also runs when the assertions pass, leaving availability on as the test
                    // found it.
                    store.Post("/operator/available?on=true");
                }
            }
        }

        /// <summary>The network lost during a chat and back: the chat goes on in the same room
        /// until the operator ends it; a new chat can be started after.</summary>
        [Fact]
        public void ChatSurvivesALostConnection()
        {
            using (var phone = store.NewPhone())
            {
                var (room, screen) = StartChat(phone, "Kim", "Do you stock M8 bolts?");
                phone.Do("tap " + Store.N(screen, "HIDE"));
                // The network drops and returns while the chat is hidden. The operator's next
                // message, posted to the same room id, must still reach the phone's badge.
                phone.Do("offline");
                phone.Do("online");
                store.Post($"/operator/chats/{room}/send?text=Still%20there?");
                screen = Until(phone, "Chat (1)");
                screen = phone.Do("tap " + Toolbar(screen, "Chat"));
                Assert.Contains("Still there? | Sam", screen);

                store.Post($"/operator/chats/{room}/end?name=Sam");
                // When the operator ends the chat, the page offers a Close Chat button in place of
                // the input.
                screen = Until(phone, "button: Close Chat");
                screen = phone.Do("tap " + Store.N(screen, "Close Chat"));
                // After closing, the toolbar line has no Chat item, so the shortcut to the hidden
                // chat is gone.
                Assert.DoesNotContain("Chat", Regex.Match(screen, "toolbar:.*").Value);
                screen = phone.Do("menu");
                phone.Do("tap " + Store.N(screen, "| Online Chat"));
                // The menu entry now opens a fresh request form, not the ended room.
                Until(phone, "button: Start Chat");
            }
        }

        [Fact]
        public void ContactUsCallsMailsAndChats()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Open(phone, "Contact Us");
                phone.Do("tap " + Store.N(screen, "(503) 555-0100"));
                phone.Do("tap " + Store.N(screen, "help@solri.example"));
                // The dial URI carries the number in a different format from the one displayed on
                // the page.
                Assert.Equal(new[] { "tel:503-555-0100", "mailto:help@solri.example" }, phone.Opened.Select(u => u.ToString()));
                Assert.Contains("(HelpMeFindItPage)", phone.Do("tap " + Store.N(screen, "finditIcon")));
                screen = phone.Do("back");
                phone.Do("tap " + Store.N(screen, "Let's chat!"));
                screen = Until(phone, "button: Start Chat");
                Assert.Contains("(ChatPage)", screen);
                // Started with no name or message: the form stays and no request goes out.
                var rooms = JObject.Parse(store.Get("/operator/chats"))["Rooms"].Count();
                Assert.Contains("button: Start Chat", phone.Do("tap " + Store.N(screen, "Start Chat")));
                // Equal room counts before and after show that the empty form sent nothing to the
                // server.
                Assert.Equal(rooms, JObject.Parse(store.Get("/operator/chats"))["Rooms"].Count());
            }
        }

        [Fact]
        public void FindsBranchesNearThePhoneAndAPostalCode()
        {
            using (var phone = store.NewPhone())
            {
                phone.Start();
                phone.Do("back");
                // The location is set before the page opens. The page fills its search entry with
                // the postal code for that point and lists branches by distance.
                phone.Do("locate 45.52 -122.68");
                var screen = phone.Do("menu");
                screen = phone.Do("tap " + Store.N(screen, "| Find a Branch"));
                Assert.Contains("entry \"Search by City, State or Zip\": 97209", screen);
                // "[^\n]*" keeps each part of the match within one line, so the pattern checks the
                // first two branch lines in order.
                Assert.Matches(@"Portland Main \|[^\n]*\n[^\n]*Gresham East \| 12\.1 mi", screen);

                phone.Do($"type {Store.N(screen, "Search by City")} 98121");
                // The search button is assumed to be numbered one after the entry: the entry's
                // number plus one.
                screen = phone.Do("tap " + (int.Parse(Store.N(screen, "Search by City")) + 1));
                // The list is sorted nearest first, with each distance measured from the searched
                // code, not from the phone.
                Assert.Matches(@"Seattle \| 3\.1 mi[^\n]*\n[^\n]*Portland Main \| 144\.8 mi[^\n]*\n[^\n]*Gresham East \| 145\.6 mi[^\n]*\n[^\n]*Boise \| 405\.4 mi", screen);

                screen = phone.Do("tap " + Store.N(screen, "Seattle |"));
                Assert.Contains("(BranchLocationDetailPage)", screen);
                Assert.DoesNotContain("Toll Free:", screen);
                phone.Do("tap " + Store.N(screen, "(206) 555-0103"));
                phone.Do("tap " + Store.N(screen, "Get Directions"));
                // OriginalString keeps the URIs exactly as the app built them. The directions link
                // uses the phone's coordinates as origin and the branch's address as destination.
                Assert.Equal(new[] { "tel:(206) 555-0103", "https://www.google.com/maps/dir/?api=1&origin=45.52,-122.68&destination=3300+Airport+Way+S+Seattle+WA+98134" },
                    phone.Opened.Select(u => u.OriginalString));
            }
        }

        /// <summary>A code with no branch within 500 miles, a code beside one, and the current location once the phone has moved.</summary>
        [Fact]
        public void BranchSearchNearestFirstWithinReach()
        {
            using (var phone = store.NewPhone())
            {
                phone.Start();
                phone.Do("back");
                phone.Do("locate 43.62 -116.21");
                var screen = phone.Do("menu");
                screen = phone.Do("tap " + Store.N(screen, "| Find a Branch"));
                var entry = Store.N(screen, "Search by City");
                Assert.Contains("entry \"Search by City, State or Zip\": 83702", screen);
                Assert.Matches(@"Boise \|[^\n]*\n[^\n]*Gresham East \| 333\.2 mi[^\n]*\n[^\n]*Portland Main \| 344\.9 mi[^\n]*\n[^\n]*Seattle \| 402\.6 mi", screen);

                phone.Do($"type {entry} 10001");
                // A code with no branch within reach shows the empty message, and the earlier list
                // is gone.
                screen = phone.Do("tap " + (int.Parse(entry) + 1));
                Assert.Contains("No Branches found!", screen);
                Assert.DoesNotContain("Boise", screen);

                phone.Do("locate 47.61 -122.335");
                // Moving the phone and then tapping Get Current Location refills the entry from
                // the new point and lists again.
                screen = phone.Do("tap " + Store.N(screen, "Get Current Location"));
                Assert.Contains("entry \"Search by City, State or Zip\": 98101", screen);
                Assert.Matches(@"Seattle \| 2\.6 mi", screen);
            }
        }

        [Fact]
        public void HelpShowsTheStoresFaqAndTakesFeedback()
        {
            using (var phone = store.NewPhone())
            {
                var screen = Open(phone, "Help");
                // The FAQ rows are numbered from 1, and the fifth sits four lines below the first.
                Assert.Matches(@"\[1\] How do I track my order\?.*\n.*\n.*\n.*\n\[5\] How do I return an item\?", screen);
                screen = phone.Do("tap " + Store.N(screen, "How do I return an item?"));
                Assert.Contains("Call your branch within 30 days with your invoice number. See our returns policy.", screen);
                phone.Do("tap " + Store.N(screen, "link: returns policy"));
                // The link goes to the system opener while the app stays on the answer page. The
                // back below returns to the FAQ list.
                Assert.Contains("(AppHelpDetailPage)", phone.Do("show"));
                screen = phone.Do("back");
                phone.Do("tap " + Store.N(screen, "Send Feedback"));
                // Both links are recorded in the order tapped: the returns page, then the app's
                // store listing.
                Assert.Equal(new[] { "https://www.store.example/returns", "https://play.google.com/store/apps/details?id=com.solridex.app" },
                    phone.Opened.Select(u => u.ToString()));
            }
        }

        /// <summary>A banner linking into the store's site opens it in the app without the site's
        /// frame; a link elsewhere goes to the browser.</summary>
        [Fact]
        public void BannerOpensTheSitesPromotionInTheApp()
        {
            using (var phone = store.NewPhone())
            {
                phone.Start();
                var screen = phone.Do("back");
                screen = phone.Do("tap " + Store.N(screen, "banners/sale.png"));
                Assert.Contains("== Spring sale (ContentWebPage) ==", screen);
                // The in-app page loads the site address with an explicit port and the
                // empty-layout parameters added, which drop the site's frame.
                Assert.Contains("[web page https://www.store.example:443/promotions/spring-sale?region=west&layout=_layoutEmpty&forceLayout=true]", screen);
                screen = phone.Do("back");
                screen = phone.Do("tap " + Store.N(screen, "banners/promo.png"));
                Assert.Contains("(HomePage)", screen);
                // A banner pointing outside the site leaves the app on Home and is the only URI
                // opened.
                Assert.Equal("https://store.api.example/promotions", phone.Opened.Single().ToString());
            }
        }

        /// <summary>The tour shows on the first start only.</summary>
        [Fact]
        public void WhatsNewShowsOnce()
        {
            // A new temporary data folder makes the first phone a first start. The second phone
            // reuses the folder, so the tour-seen state written by the first must be read back
            // from it.
            var data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "solridex-phone-" + Guid.NewGuid().ToString("N"));
            using (var phone = new Phone.Phone(data))
            {
                var screen = phone.Start();
                Assert.Contains("## popup: NewFeaturesPopupView", screen);
                Assert.Contains("Introducing Speech Recognition", screen);
                screen = phone.Do("tap " + Store.N(screen, "DONE"));
                Assert.DoesNotContain("popup", screen);
            }
            using (var phone = new Phone.Phone(data))
            {
                var screen = phone.Start();
                Assert.Contains("(HomePage)", screen);
                Assert.DoesNotContain("NewFeaturesPopupView", screen);
            }
        }

        /// <summary>An exception nothing handles reaches the store's error list through 002, once.</summary>
        [Fact]
        public void UnhandledExceptionIsReportedOnce()
        {
            using (var phone = store.NewPhone())
            {
                phone.Start();
                // The unique message lets the test find its own report among errors that other
                // tests send to the shared server.
                var message = "Nothing handles this " + Guid.NewGuid().ToString("N");
                // The throw is queued on the main thread from inside Run, so it escapes Run and
                // reaches the app's unhandled-exception path.
                phone.Run(() => Device.BeginInvokeOnMainThread(() => throw new InvalidOperationException(message)));
                Assert.Contains("crash: InvalidOperationException: " + message, phone.Do("show"));
                // The null-conditional operators skip error entries that have no Exception or no
                // Message.
                JToken[] Reports() => JArray.Parse(store.Get("/errors")).Where(e => ((string)e["Exception"]?["Message"])?.Contains(message) == true).ToArray();
                Eventually(() => Reports().Length > 0);
                // Had the report failed and come back as a crash of its own, more would follow.
                Thread.Sleep(1000);
                // After the wait above, exactly one report must exist. A report that failed and
                // was itself reported as a crash would leave several.
                var report = Assert.Single(Reports());
                // The report records a fixed method-name marker and the platform and OS version
                // the phone presents.
                Assert.Equal("UNHANDLED EXCEPTION", (string)report["MethodName"]);
                Assert.Equal("Android", (string)report["Platform"]);
                Assert.Equal("13", (string)report["OSVersion"]);
            }
        }
    }
}
