/*
 * Checks how the app passes notifications from the site's pages to the phone as calls, emails, map
 * links and plain messages, handles a repeated value once, and ignores pages off the site.
 */
using Xunit;

namespace TorriDor.Tests
{
    public class NotifyTests : PhoneTest
    {
        [Theory]
        [InlineData("tel:5551234", "task: call 5551234")]
        [InlineData("mailto:a@b.c?subject=S", "task: email a@b.c, subject S")]
        [InlineData("mailto:a@b.c", "task: email a@b.c")]
        [InlineData("maps:q=Zocalo", "task: open maps:q=Zocalo")]
        [InlineData("hello", "message: hello")]
        public void ANotificationGoesToThePhone(string value, string shown)
        {
            Start();

            Assert.Equal(new[] { shown }, Shown(() => phone.Notify(value)));
        }

        [Fact]
        public void TheSameNotificationTwiceInARowIsHandledOnce()
        {
            Start();
            phone.Notify("tel:5551234");
            phone.Notify("tel:5551234");

            // Exactly one call line among all the lines shown means the second, identical
            // notification did nothing.
            Assert.Single(Lines, line => line == "task: call 5551234");
        }

        [Fact]
        public void ANotificationFromAPageOffTheSiteIsIgnored()
        {
            Start();
            Open("http://example.com/");

            Assert.Empty(Shown(() => phone.Notify("tel:5551234")));
        }
    }
}
