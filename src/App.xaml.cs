using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace TorriDor
{
    public partial class App : Application
    {
        /// <summary>
        /// Name of the single file in the application's isolated store that holds the last saved
        /// state record.
        /// </summary>
        public static String ISO_STORE_FILE = "taApplStore.txt";
        /// <summary>
        /// These three markers frame each saved record, and files already written use them, so
        /// changing them changes the stored format.
        /// </summary>
        public const string STATE_PREFIX = "state=";
        public const string DATE_PREFIX = ",date=";
        public const string END_STRING = ",end";

        /// <summary>
        /// Key in session memory. That memory is kept only across deactivation and reactivation,
        /// not after closing.
        /// </summary>
        private const string STATE_KEY = "taCurrentState";

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Stays null until a page is assigned, so every lifecycle handler checks it first.
        /// </summary>
        public static MainPage Page { get; set; }

        public static string SavedStateString { get; set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {

            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();


            // Phone-specific initialization
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

		// Code to execute when the application is activated (brought to foreground)
		// This code will not execute when the application is first launched
		private void Application_Activated(object sender, ActivatedEventArgs e)
		{
            // Null when nothing usable was stored, either because the key is missing or because
            // the value was empty or not a string.
            string stateString = GetCurrentStateFromState();
            if (stateString != null && !stateString.Equals(""))
            {
                if (Page != null)
                {
                    Page.SetCurrentStateStringOnLoad(stateString);
                }
                else
                {
                    // No page exists yet, so the state is held here until one is assigned.
                    SavedStateString = stateString;
                }
            }
		}

		// Code to execute when the application is deactivated (sent to background)
		// This code will not execute when the application is closing
		private void Application_Deactivated(object sender, DeactivatedEventArgs e)
		{
            MainPage page = Page;
            if (page == null)
            {
                return;
            }

            // Called before any state check, so the page is told even when nothing ends up saved.
            page.AppIsGoingToBackground();

            string strCurrentState = page.GetCurrentStateString();
            if (strCurrentState == null || strCurrentState.Equals(""))
            {
                return;
            }

            // Written to session memory and also to the file, because session memory is lost if
            // the app is later terminated.
            PhoneApplicationService.Current.State[STATE_KEY] = strCurrentState;
            PersistStateToIsolatedStorage(strCurrentState);
		}

		// Code to execute when the application is closing (eg, user hit Back)
		// This code will not execute when the application is deactivated
		private void Application_Closing(object sender, ClosingEventArgs e)
		{
            // Unlike deactivation, closing skips AppIsGoingToBackground and session memory, and
            // saves only to the file.
            MainPage page = Page;
            if (page == null)
            {            
                return;
            }

            string strCurrentState = page.GetCurrentStateString();
            if (strCurrentState == null || strCurrentState.Equals(""))
            {
                return;
            }

            PersistStateToIsolatedStorage(strCurrentState);
		}


        String GetCurrentStateFromState()
        {
            if (PhoneApplicationService.Current.State.ContainsKey(STATE_KEY))
            {
                // A value that is not a string becomes null here and is treated as no state.
                String state = PhoneApplicationService.Current.State[STATE_KEY] as String;
                if (state != null && !state.Equals(""))
                {
                    return state;
                }
            }

            return null;
        }

        void PersistStateToIsolatedStorage(String currentStateString)
        {
            // For example, state "abc" at Ticks 634000000000000000 is saved as
            // "state=abc,date=634000000000000000,end". Ticks uses local time.
            SaveDataToIsolatedStorage(ISO_STORE_FILE, STATE_PREFIX + currentStateString + DATE_PREFIX + DateTime.Now.Ticks + END_STRING);
        }

        void SaveDataToIsolatedStorage(string isoFileName, string value)
        {
            // Any storage failure is swallowed, so state may simply go unsaved, possibly after the
            // old file was already deleted.
            try
            {
                using IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();

                // If the file already exists, delete it before recreating it.

                if (isoFile.FileExists(isoFileName))
                {
                    // A failed delete is ignored because FileMode.Create below truncates the file
                    // anyway.
                    try
                    {
                        isoFile.DeleteFile(isoFileName);
                    }
                    catch (Exception)
                    {
                    }
                }

                // create the file

                using StreamWriter writer = new StreamWriter(isoFile.OpenFile(isoFileName, FileMode.Create));

                // write it into the file
                writer.Write(value);
            }
            catch (Exception)
            {
            }
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
        }

        #region Phone application initialization

        // Avoid double-initialization
        bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
            {
                return;
            }
            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation, so the splash screen stays up
            // until then.
            RootFrame.Navigated += new NavigatedEventHandler(CompleteInitializePhoneApplication);

            // Handle navigation failures
            RootFrame.NavigationFailed += new NavigationFailedEventHandler(RootFrame_NavigationFailed);

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
            {
                RootVisual = RootFrame;
            }
            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
