/*
 * Drives one phone through its start screen, the menu, going offline and back online, then edits
 * its stored site settings. It then starts a second phone on the same data directory and checks
 * that no out-of-date warning appears. The Store fixture supplies the server and fresh phones.
 */
using SolriDex.Helpers;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>
    /// Sharing the "phone" collection gives this class the one Store instance through its
    /// constructor, and xUnit runs the collection's tests one after another.
    /// </summary>
    [Collection("phone")]
    public class StartTests
    {
        readonly Store store;

        public StartTests(Store store)
        {
            this.store = store;
        }

        /// <summary>The start job: StartPage's checks, then MainMenu with HomePage showing the
        /// store's categories and banners; the menu, and going offline and back.</summary>
        [Fact]
        public void StartsOnHomeWithTheStoresCategories()
        {
            // The directory is kept outside the first using so that the second phone reopens the
            // same data after the first is disposed.
            string data;
            using (var phone = store.NewPhone())
            {
                data = phone.DataDir;
                var screen = phone.Start();
                Assert.Contains("(HomePage)", screen);
                Assert.Contains("| Fasteners", screen);
                Assert.Contains("[image https://store.api.example/images/banners/tools.png]", screen);
                Assert.IsType<MainMenu>(phone.App.MainPage);

                screen = phone.Do("menu");
                Assert.Contains("| Find a Branch", screen);
                Assert.Contains("| Login", screen);

                screen = phone.Do("back");
                screen = phone.Do("offline");
                // Store.N takes the [N] number of the "Go Offline" line from the screen that
                // "offline" showed, so the tap picks that choice.
                screen = phone.Do("tap " + Store.N(screen, "Go Offline"));
                Assert.Contains("(OfflineHomePage)", screen);
                Assert.Contains("| Order Templates", phone.Do("menu"));

                screen = phone.Do("online");
                Assert.Contains("(HomePage)", screen);
                Assert.Contains("| Fasteners", screen);

                // The change goes through StorageHelper on the phone so that the restarted phone
                // reads it back.
                phone.Run(() =>
                {
                    var settings = StorageHelper.GetSiteSettings();
                    settings.CurrentAppVersion = "2020.0.0";
                    StorageHelper.SetSiteSettings(settings);
                });
                phone.Do("sleep");
            }
            // The store's minimum version 2020.0.0 is older than the app's 2020.1.5: no warning.
            using (var phone = new Phone.Phone(data))
            {
                var screen = phone.Start();
                Assert.Contains("(HomePage)", screen);
                Assert.DoesNotContain("out of date", screen);
            }
        }
    }
}
