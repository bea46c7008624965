/*
 * Checks how the page shown comes back after the app is left: by Return in the same process, from
 * the isolated-storage file in a new process, or from a state dictionary passed to Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Xunit;

namespace TorriDor.Tests
{
    public class StateTests : PhoneTest
    {
        [Fact]
        public void StartKeyThenReturnShowsThePageAgain()
        {
            Start();
            phone.Tap("Saves");
            phone.StartKey();

            Assert.Equal(new[] { "browser: " + Saves }, Shown(phone.Return));
        }

        [Fact]
        public void ANewStartBringsBackThePageSaved()
        {
            Start();
            phone.Tap("Saves");
            phone.StartKey();
            NewProcess();

            Assert.Contains("browser: " + Saves, Shown(Start));
        }

        [Theory]
        [InlineData(Site + "Hotels", 31)]
        [InlineData("http://example.com/", 1)]
        public void AStaleOrOffSiteSavedPageIsNotBroughtBack(string url, int minutesAgo)
        {
            // Writes the saved file by hand: prefix, url and isGpsAllowed fields, then the save
            // time in ticks and the end marker.
            using (StreamWriter writer = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(App.ISO_STORE_FILE, FileMode.Create)))
            {
                writer.Write(App.STATE_PREFIX + "url:" + url + "|isGpsAllowed:true" + App.DATE_PREFIX + DateTime.Now.AddMinutes(-minutesAgo).Ticks + App.END_STRING);
            }

            Assert.Equal(new[] { "browser: " + Launcher, "app bar: Home, Nearby, Saves" }, Shown(Start));
        }

        [Fact]
        public void AStateHandedOverBeforeAnyPageIsUsedByTheNextPage()
        {
            Start();
            phone.Tap("Saves");
            phone.StartKey();
            IDictionary<string, object> state = PhoneApplicationService.Current.State;
            // With the file gone, Saves can come back only through the state passed to Start.
            DeleteSavedState();
            NewProcess();

            Assert.Contains("browser: " + Saves, Shown(() => phone.Start(() => new App(), state)));
        }
    }
}
