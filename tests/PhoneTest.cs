using System;
using System.IO;
using System.IO.IsolatedStorage;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorriDor.Tests
{
    /// <summary>Each test starts on a new stand-in phone, as a new process of the app would: no page, no saved state.</summary>
    public abstract class PhoneTest
    {
        protected const string Site = "http://www.torridor.com/";
        protected const string Launcher = Site + "MobileWinphoneLauncher?version=1.0&language=en-US";
        private readonly StringWriter output = new StringWriter();
        protected Phone phone = new Phone();

        protected PhoneTest()
        {
            Console.SetOut(output);
            App.Page = null;
            App.SavedStateString = null;
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(App.ISO_STORE_FILE))
            {
                store.DeleteFile(App.ISO_STORE_FILE);
            }
        }

        protected string[] Lines { get { return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries); } }
        protected string LastLine { get { return Lines[Lines.Length - 1]; } }

        protected void Start()
        {
            phone.Start(() => new App());
        }
    }
}
