/*
 * Checks the Nearby flow: the privacy prompt, allowing it and getting a fix, cancelling or backing
 * out of the prompt, the privacy policy link, and the error shown when location is off or is
 * turned off.
 */
using Xunit;

namespace TorriDor.Tests
{
    public class NearbyTests : PhoneTest
    {
        private const string Prompt = "prompt: Privacy warning | TorriDor can find nearby monuments, hotels, restaurants, and things to do using location services (ie, GPS and WiFi), but your approval is required .. Is this ok? | Privacy policy | allow | cancel";
        private const string GpsError = "message: Error: A problem occurred while trying to use GPS location services. Please try again later.";

        [Fact]
        public void NearbyAsksThenOpensTheLocationPageAtTheFix()
        {
            Start();
            phone.Tap("Nearby");
            Assert.Equal(Prompt, LastLine);

            Assert.True(phone.Tap("allow"));
            phone.Gps(19.4326, -99.1332);

            // The fix goes into the URL longitude first, with six decimals: -99.1332 becomes
            // -99.133200 and 19.4326 becomes 19.432600.
            Assert.Equal("browser: " + Site + "MobileLocation?longitude=-99.133200&latitude=19.432600&goTo=MobileRestaurants", LastLine);
        }

        [Fact]
        public void LocationTurnedOffWhileTheWatcherRunsIsAnError()
        {
            Start();
            phone.Tap("Nearby");
            phone.Tap("allow");
            phone.GpsOff();
            Assert.Equal(GpsError, LastLine);

            phone.Gps(19.4326, -99.1332);
            // After the error, a later fix opens no location page, so the last line stays the
            // error.
            Assert.Equal(GpsError, LastLine);
        }

        [Fact]
        public void LocationOffIsAnError()
        {
            Start();
            phone.GpsOff();
            phone.Tap("Nearby");

            // With location off before allow is tapped, the tap shows only the error and opens no
            // page.
            Assert.Equal(new[] { GpsError }, Shown(() => phone.Tap("allow")));
        }

        [Fact]
        public void CancelClosesThePromptAndTheNextNearbyAsksAgain()
        {
            Start();
            phone.Tap("Nearby");
            phone.Tap("cancel");

            Assert.Equal(new[] { Prompt }, Shown(() => phone.Tap("Nearby")));
        }

        [Fact]
        public void BackClosesThePromptWithoutAHistoryStep()
        {
            Start();
            phone.Tap("Home");
            phone.Tap("Nearby");

            Assert.Empty(Shown(phone.Back));
            Assert.False(phone.Closed);
            // The prompt is gone, so its allow button can no longer be found to tap.
            Assert.False(phone.Tap("allow"));
        }

        [Fact]
        public void ThePrivacyPolicyLinkOpensItsPage()
        {
            Start();
            phone.Tap("Nearby");

            Assert.Equal(new[] { "browser: " + Site + "pages/privacy.html" }, Shown(() => phone.Tap("Privacy policy")));
        }
    }
}
