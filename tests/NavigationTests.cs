/*
 * Checks navigation through the app: which page each button opens, how Back walks the history
 * before closing the app and saving its state, which pages the history keeps, the error for a page
 * that does not confirm it loaded, and the browser size after turning.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using Xunit;

namespace TorriDor.Tests
{
    public class NavigationTests : PhoneTest
    {
        [Theory]
        [InlineData("Home", Site)]
        [InlineData("goToHomeTopButton", Site)]
        [InlineData("Saves", Saves)]
        public void EachButtonOpensItsPage(string button, string page)
        {
            Start();

            Assert.Equal(new[] { "browser: " + page }, Shown(() => phone.Tap(button)));
        }

        [Fact]
        public void BackWalksTheHistoryThenClosesAndSavesThePageShown()
        {
            Start();
            phone.Tap("Home");
            phone.Tap("Saves");

            Assert.Equal(new[] { "browser: " + Site }, Shown(phone.Back));
            Assert.Equal(new[] { "browser: " + Launcher }, Shown(phone.Back));
            Assert.False(phone.Closed);
            phone.Back();
            Assert.True(phone.Closed);
            string saved = new StreamReader(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(App.ISO_STORE_FILE, FileMode.Open)).ReadToEnd();
            // The saved state names the launcher, the page shown when the app closed, and gives
            // the GPS answer as unknown because Nearby was never used.
            Assert.StartsWith(App.STATE_PREFIX + "url:" + Launcher + "|isGpsAllowed:unknown" + App.DATE_PREFIX, saved);
        }

        [Fact]
        public void ConsecutiveResultsPagesKeepOneHistoryEntry()
        {
            Start();
            phone.Tap("Home");
            Open(Site + "mobile/results?page=1");
            Open(Site + "mobile/results?page=2");

            // Two results pages in a row share one entry, so a single Back returns to the home
            // page.
            Assert.Equal(new[] { "browser: " + Site }, Shown(phone.Back));
        }

        [Fact]
        public void CommercePagesAreNotRecorded()
        {
            Start();
            phone.Tap("Home");
            Open(Site + "Commerce?id=1");

            // Back from the Commerce page shows the launcher, the entry before the home page, just
            // as it would from the home page itself.
            Assert.Equal(new[] { "browser: " + Launcher }, Shown(phone.Back));
        }

        [Theory]
        [InlineData("N")]
        [InlineData(null)]
        public void APageThatDoesNotSayItIsLoadedIsAnError(string answer)
        {
            Start();
            phone.Tap("Home");
            // A null answer removes the script, so InvokeScript throws instead of answering "N";
            // both cases must count as a failed load.
            phone.Script("taIsPageLoaded", answer);
            phone.Tap("Saves");

            Assert.Equal("message: Error: A problem occurred while loading the TorriDor Mexico page. Please check your internet connection and try again later.", LastLine);
            Assert.Equal(Visibility.Visible, App.Page.webViewLoadingImg.Visibility);
            phone.Back();
            Assert.True(phone.Closed);
        }

        [Fact]
        public void TurningSetsTheBrowserSize()
        {
            Start();

            phone.Turn();
            // The landscape screen is 800 by 480, so the browser is 42 narrower and 70 shorter; in
            // portrait, at 480 by 800, it keeps the full width and is 30 shorter.
            Assert.Equal((758.0, 410.0), (App.Page.webView.Width, App.Page.webView.Height));
            phone.Turn();
            Assert.Equal((480.0, 770.0), (App.Page.webView.Width, App.Page.webView.Height));
        }
    }
}
