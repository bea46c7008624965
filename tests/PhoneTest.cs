using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorriDor.Tests
{
    /// <summary>Each test starts on a new stand-in phone with nothing saved; the phone's output lines are what it showed.</summary>
    public abstract class PhoneTest
    {
        protected const string Site = "http://www.torridor.com/";
        protected const string Launcher = Site + "MobileWinphoneLauncher?version=1.0&language=en-US";
        protected const string Saves = Site + "MemberProfile-cmv";
        private readonly StringWriter output = new StringWriter();
        protected Phone phone;

        protected PhoneTest()
        {
            Console.SetOut(output);
            DeleteSavedState();
            NewProcess();
        }

        protected string[] Lines { get { return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries); } }
        protected string LastLine { get { return Lines.Last(); } }

        protected void Start()
        {
            phone.Start(() => new App());
        }

        /// <summary>What the phone showed while the input was handled.</summary>
        protected string[] Shown(Action input)
        {
            int before = Lines.Length;
            input();
            return Lines.Skip(before).ToArray();
        }

        /// <summary>The page shown follows a link to the URL.</summary>
        protected void Open(string url)
        {
            App.Page.webView.Navigate(new Uri(url));
            phone.Settle();
        }

        /// <summary>A new phone and a new process of the app: no page, nothing held in memory.</summary>
        protected void NewProcess()
        {
            phone = new Phone();
            App.Page = null;
            App.SavedStateString = null;
        }

        protected static void DeleteSavedState()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(App.ISO_STORE_FILE))
            {
                store.DeleteFile(App.ISO_STORE_FILE);
            }
        }
    }
}
