using Xunit;

namespace SolriDex.Tests
{
    /// <summary>
    /// Tests in the "phone" collection run one at a time and share one Store fixture, which the
    /// constructor receives.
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
            // The phone is disposed even when an assert throws.
            using (var phone = store.NewPhone())
            {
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
                screen = phone.Do("tap " + Store.N(screen, "Go Offline"));
                Assert.Contains("(OfflineHomePage)", screen);
                Assert.Contains("| Order Templates", phone.Do("menu"));

                // Coming back online must show the store's categories again, not just HomePage.
                screen = phone.Do("online");
                Assert.Contains("(HomePage)", screen);
                Assert.Contains("| Fasteners", screen);
            }
        }
    }
}
