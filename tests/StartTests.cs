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
    }
}
