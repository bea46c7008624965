/*
 * Checks what a fresh start shows and how the app bar follows the page's taIsSavesDisabled value.
 */
using System.Windows;
using Xunit;

namespace TorriDor.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartShowsTheLauncherThenTheAppBar()
        {
            Start();

            Assert.Equal(new[] { "browser: " + Launcher, "app bar: Home, Nearby, Saves" }, Lines);
            Assert.Equal(Visibility.Collapsed, App.Page.webViewLoadingImg.Visibility);
        }

        [Fact]
        public void SavesDisabledBeforeTheAppBarIsBuiltIsLeftOut()
        {
            // Set before Start, so the first app bar built already lacks Saves.
            phone.Script("taIsSavesDisabled", "true");
            Start();

            Assert.Equal("app bar: Home, Nearby", LastLine);
        }

        [Fact]
        public void SavesDisabledLaterIsRemovedOnTheFirstPageAfterAReturn()
        {
            Start();
            phone.Script("taIsSavesDisabled", "true");
            // Tapping Home shows only the browser line; the app bar is not rebuilt yet.
            Assert.Equal(new[] { "browser: " + Site }, Shown(() => phone.Tap("Home")));

            phone.StartKey();
            // After StartKey and Return, the app bar is rebuilt without Saves.
            Assert.Equal(new[] { "browser: " + Site, "app bar: Home, Nearby" }, Shown(phone.Return));
        }
    }
}
