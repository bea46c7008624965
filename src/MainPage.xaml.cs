/*
 * Hosts a full-page web view that wraps the mobile site rooted at TA_BASE_URL and adds native
 * phone behavior around it. The page keeps its own back stack of visited URLs: the Navigating
 * handler trims it, the LoadCompleted handler pushes onto it, and the hardware back key pops it. A
 * recent URL can be restored from tombstone state or from a timestamped isolated-storage record.
 * URLs carrying APP_LAT/APP_LNG placeholders are intercepted and filled in from a one-shot GPS
 * fix, which is gated by a consent popup. Pages call into the app through ScriptNotify strings,
 * and the app calls the page scripts taIsPageLoaded and taIsSavesDisabled after each load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Media;
using System.Device.Location;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Threading;
using TorriDor.Resources;


namespace TorriDor
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Query suffix for the first page, built once when the type initializes; the language code
        /// is appended at load time, giving for example
        /// "MobileWinphoneLauncher?version=1.2&amp;language=fr-FR".
        /// </summary>
        private static string launcherSuffix = "MobileWinphoneLauncher?version=" + GetVersionNumber() + "&language=";
        private static string privacyPolicySuffix = "pages/privacy.html";
        /// <summary>
        /// At most one location watcher exists at a time; it is non-null only between
        /// StartLocationService and the first position fix, a Disabled status, or a permission
        /// failure.
        /// </summary>
        private GeoCoordinateWatcher watcher;
        /// <summary>
        /// Set by the back-key handler so the next LoadCompleted does not push the page it returns
        /// to, and so Navigating skips its stack trimming; it is cleared at the end of every
        /// LoadCompleted.
        /// </summary>
        private bool isGoingBack;
        /// <summary>
        /// URL still holding the APP_LAT/APP_LNG placeholders while a GPS fix is pending; null
        /// means there is nothing to fill in, and any fix that arrives is discarded.
        /// </summary>
        private string tempLocationUrl;
        /// <summary>
        /// App-side history of loaded URLs, with the current page on top once its load completes;
        /// it is reset whenever there is no network or a page reports that it did not load.
        /// </summary>
        private Stack<Uri> navigationStack = new Stack<Uri>();
        /// <summary>
        /// URL of the last completed load, excluding /Commerce and /ShowUrl pages; it is used for
        /// back-stack duplicate checks, for the saved state string and for reloading form pages.
        /// </summary>
        private string currentUrl = "";
        /// <summary>
        /// URL to open once the first page finishes loading; an empty string means none is pending.
        /// </summary>
        private string pendingRestartUrl = "";
        private LocalizedStrings strs = new LocalizedStrings();
        /// <summary>
        /// Set once a URL from isolated storage has been accepted, so that state does not override
        /// a URL applied later.
        /// </summary>
        private bool isUrlSetFromTempStorage = false;
        /// <summary>
        /// Ensures taIsSavesDisabled is queried only once per foreground session;
        /// AppIsGoingToBackground resets it.
        /// </summary>
        private bool hasCheckedForDisabledDynamicMenuBarItems = false;
        private ApplicationBarIconButton mySavesButton = null;
        /// <summary>
        /// Records that the saves button must be left out when the app bar is built later, because
        /// the page disabled it before the bar existed.
        /// </summary>
        private bool shouldDisableSaves = false;
        private Popup gpsPrompt;
        /// <summary>
        /// Tri-state string: "unknown", "true" or "false". Only "true" skips the consent popup, and
        /// the value round-trips through the state string.
        /// </summary>
        private String isGpsAllowed = "unknown";
        /// <summary>
        /// Last ScriptNotify value acted on, used to drop an immediate repeat of the same value.
        /// </summary>
        private String curMsgBoxValue = "";

        public MainPage()
        {

            // try to handle the user setting different region and language combinations that tigger invalid url requests:
            CultureInfo nativeCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            CultureInfo curCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            if (curCulture != null)
            {
                // Resource lookups follow the thread's formatting culture rather than the UI
                // culture, so a region and language mismatch is resolved here before any string is
                // read.
                AppResources.Culture = curCulture;
            }

            try
            {
                // For any culture other than en-US, while the base URL resource still ends with
                // the default host, the formatting culture is replaced with the UI culture, or
                // with en-US when there is none. Resources are then reloaded for the new culture.
                if (curCulture == null || !curCulture.Equals(new CultureInfo("en-US")))
                {
                    if (AppResources.TA_BASE_URL.EndsWith("www.torridor.com"))
                    {
                        System.Threading.Thread.CurrentThread.CurrentCulture = ((nativeCulture != null) ? nativeCulture : new CultureInfo("en-US"));
                        AppResources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    }
                }
                // If the localized home_button text contains the "mw_home" marker, the culture
                // falls back to en-US. Any culture exception leaves the defaults in place.
                if (AppResources.home_button.Contains("mw_home"))
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    AppResources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                }
            }
            catch (Exception ex) 
            { 
                // do nothing - handle using defaults
            }


            // Handlers are attached only after InitializeComponent has created webView. Script
            // must be enabled before any navigation, because ScriptNotify and InvokeScript both
            // depend on it.
            InitializeComponent();
            progressBarPanel.Visibility = Visibility.Collapsed;
            webView.ScriptNotify += new EventHandler<NotifyEventArgs>(phone_ScriptNotify);
            webView.IsScriptEnabled = true;

            // Exposes this page instance through App.Page.
            App.Page = this;

            // cache StateString for back page identification
            if (App.SavedStateString != null)
            {
                // A saved tombstone URL is kept only if it belongs to the localized base site. It
                // is opened after the first load completes, and because it is set here, a later
                // isolated-storage URL will not replace it.
                string restartUrl = ParseUrlFromStateString(App.SavedStateString);
                if (restartUrl != null && restartUrl.StartsWith(getLocalizedBaseUrl()))
                {
                    // wait until page is loaded before trying to set url from temp storage
                    pendingRestartUrl = restartUrl;
                }
            }

			// begin the async retrieval of the stored tombstone state string if we have not already found an update
			if (!isUrlSetFromTempStorage)
			{
				GetIsolatedDataAsync();
			}
        }

        /// <summary>
        /// Reads isolated storage on a background thread so that constructing the page is not
        /// blocked; the result is applied on the UI thread.
        /// </summary>
        public void GetIsolatedDataAsync()
        {
            Thread t = new Thread(new ThreadStart(GetIsolatedData));
            t.Start();
        }
        // load in isolated storage for possible tombstone state data
        public void GetIsolatedData()
        {

            // Runs off the UI thread. The file contents are handed to SetIsolatedData through the
            // page Dispatcher, and nothing is dispatched when the file is absent.
            String data = "";

            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            if (isf.FileExists(App.ISO_STORE_FILE))
            {
                StreamReader sr = new StreamReader(isf.OpenFile(App.ISO_STORE_FILE, FileMode.Open));
                data = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                base.Dispatcher.BeginInvoke(() => SetIsolatedData(data));
            }
        }
        /// <summary>
        /// Expects the stored text in the form STATE_PREFIX + state + DATE_PREFIX + ticks,
        /// optionally followed by END_STRING. The state is applied only if it was written within
        /// the last 30 minutes: a record stored 20 minutes ago is used, while one stored 45 minutes
        /// ago is ignored.
        /// </summary>
        public void SetIsolatedData(String data)
        {
            if (data != null && !data.Equals(""))
            {
                // Everything from END_STRING onward is discarded; a marker at index 0 is left in
                // place, and the split below then rejects the record.
                int ix = data.IndexOf(App.END_STRING);
                if (ix > 0) data = data.Substring(0, ix);
                // Exactly one state part and one tick count must remain; any other count of parts
                // drops the record.
                String[] components = data.Split(new String[] { App.DATE_PREFIX }, StringSplitOptions.RemoveEmptyEntries);
                if (components.Length != 2) return;
                DateTime storedStateDate = new DateTime(long.Parse(components[1]));
                DateTime oldestValidDate = DateTime.Now.AddMinutes(-30);
                if (oldestValidDate <= storedStateDate)
                {
                    String newStateString = components[0];
                    if (newStateString.StartsWith(App.STATE_PREFIX))
                    {
                        newStateString = newStateString.Substring(App.STATE_PREFIX.Length);
                        SetCurrentStateStringOnLoad(newStateString);
                    }
                }
            }
        }

        public string GetCurrentUrl()
        {
            return this.currentUrl;
        }
        /// <summary>
        /// Produces the string that ParseUrlFromStateString reads back, for example
        /// "url:&lt;currentUrl&gt;|isGpsAllowed:true".
        /// </summary>
        public string GetCurrentStateString()
        {
            return "url:" + this.currentUrl + "|isGpsAllowed:"+isGpsAllowed;
        }
        /// <summary>
        /// Splits the string on the "|isGpsAllowed:" separator and, as a side effect, restores
        /// isGpsAllowed from the second part. It returns null unless there are exactly two
        /// non-empty parts. For "url:|isGpsAllowed:unknown", the URL part is "url:", which is too
        /// short to strip, so "url:" is returned and the callers' base-URL check then rejects it.
        /// </summary>
        public string ParseUrlFromStateString(string newStateString)
        {
            string[] stateComponents = newStateString.Split(new string[] { "|isGpsAllowed:" }, StringSplitOptions.RemoveEmptyEntries);
            if (stateComponents.Length != 2) return null;
            string newUrl = stateComponents[0];
            isGpsAllowed = stateComponents[1];
            if (newUrl.Length > 4)
            {
                newUrl = newUrl.Substring("url:".Length);
            } 
            return newUrl;
        }

        /// <summary>
        /// Applies a state string read from storage. The URL must start with the localized base
        /// URL, and it yields to a restart URL already set from the launch state.
        /// </summary>
        public void SetCurrentStateStringOnLoad(string newStateString)
        {
            string newUrl = ParseUrlFromStateString(newStateString);
            if (newUrl == null || newUrl.Equals("")
                || !newUrl.StartsWith(getLocalizedBaseUrl()))
                return;

            if (pendingRestartUrl != null && !pendingRestartUrl.Equals(""))
            {
                // if restartUrl was set from app launch, don't overwrite
                return;
            }
            isUrlSetFromTempStorage = true;

            // While the loading image is visible, the first page has not finished loading, so the
            // URL is queued for LoadCompleted instead of interrupting that load.
            if (webViewLoadingImg.Visibility.Equals(Visibility.Visible))
            {
                // wait until current page is loaded before navigating to new one
                pendingRestartUrl = newUrl;
            }
            else
            {
                CheckInternetConnection();
                webView.Navigate(new Uri(newUrl, UriKind.Absolute));
            }
        }

        /// <summary>
        /// Clears the per-session flags so the next load asks the page again whether saves are
        /// disabled.
        /// </summary>
        public void AppIsGoingToBackground()
        {
            hasCheckedForDisabledDynamicMenuBarItems = false;
            shouldDisableSaves = false;
        }

        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // In landscape, the content is 42 less than the page width, and the home button takes
            // half of that minus 20. For a width of 800, the content is 758 and the button is 359.
            // In portrait, the content takes the full width, and the web view height is the page
            // height minus 30.
            if(((e.Orientation & PageOrientation.Landscape) == PageOrientation.Landscape)) {
                // Respond to orientation change to landscape
                double viewWidth = ActualWidth;
                double viewHeight = ActualHeight;
                double webWidth = viewWidth - 42;
                headerRect.Width = webWidth;
                webView.Width = webWidth;
                progressBarPanel.Width = webWidth;
                webView.Height = viewHeight - 70;
                webViewLoadingImg.Width = webWidth;
                goToHomeTopButton.Width = webWidth / 2 - 20;
            }
            else                  
            {
                // Respond to orientation change to portrait
                double viewWidth = ActualWidth;
                double viewHeight = ActualHeight;
                double webWidth = viewWidth;
                headerRect.Width = webWidth;
                webView.Width = webWidth;
                webView.Height = viewHeight - 30;
                webViewLoadingImg.Width = webWidth;
                goToHomeTopButton.Width = webWidth;
            }
            
        }

        /// <summary>
        /// Implements back navigation through navigationStack instead of the frame journal. Popping
        /// or peeking an empty stack throws InvalidOperationException, which hands the key to the
        /// base class and lets the app leave the page.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The top entry is normally the page now on screen. If it equals currentUrl, the
                // entry below it is peeked but not popped, so it becomes the new top. Because
                // isGoingBack stops LoadCompleted from pushing again, the stack is then correct
                // for the next back press.
                Uri topUrl = navigationStack.Pop();

                if (topUrl == null)
                {
                    base.OnBackKeyPress(e);
                } 
                else 
                {
                    // we don't want to be able to navigate to an older version of the current url;  
                    // only want to go back one level on duplicates
                    if (topUrl.ToString().Equals(currentUrl))
                    {
                        topUrl = navigationStack.Peek();
                        // When only the current page remains, there is nowhere to go back to, so
                        // the default back behavior runs.
                        if (topUrl == null || (navigationStack.Count == 1 && topUrl.ToString().Equals(currentUrl)))
                        {
                            base.OnBackKeyPress(e);
                            return;
                        }
                    }
                    // The frame's own back navigation is cancelled; the web view navigates
                    // instead, and isGoingBack stops that load from being pushed as a new entry.
                    isGoingBack = true;
                    webView.Navigate(topUrl);
                    e.Cancel = true;
                }
            }
            catch (InvalidOperationException ex)
            {
                base.OnBackKeyPress(e);
            }
        }

        /// <summary>
        /// Opens the localized base URL, or shows the offline message and does nothing when there
        /// is no network.
        /// </summary>
        private void GoHome()
        {
            if (!CheckInternetConnection())
            {
                return;
            }
            webView.Navigate(new Uri(getLocalizedBaseUrl(), UriKind.Absolute));
        }

        /// <summary>
        /// Attached only while the GPS popup is open. A back press closes the popup as if Cancel
        /// had been tapped and keeps the page where it is.
        /// </summary>
        private void OnGps_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (gpsPrompt == null)
            {
                return;
            }
            e.Cancel = true;
            CancelGps_Click(sender, null);
        }

        /// <summary>
        /// Closes the popup, unhooks the back-key handler, and restores the app bar and system tray
        /// hidden by PopupForGps. gpsPrompt must be non-null when this is called.
        /// </summary>
        private void HidePopup()
        {
            if (Application.Current.RootVisual != null)
            {
                ((PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content).BackKeyPress -= OnGps_BackKeyPress;
            }
            gpsPrompt.IsOpen = false;
            ApplicationBar.IsVisible = true;
            SystemTray.IsVisible = true;

            gpsPrompt = null;

        }
        /// <summary>
        /// Declining location hides the pending-load indicators, drops the placeholder URL and
        /// reloads the current form page. Because isGpsAllowed becomes "false" rather than "true",
        /// the popup appears again on the next location request.
        /// </summary>
        private void CancelGps_Click(object sender, RoutedEventArgs e)
        {
            HidePopup();
            isGpsAllowed = "false";
            tempLocationUrl = null;
            webViewLoadingImg.Visibility = Visibility.Collapsed;
            progressBarPanel.Visibility = Visibility.Collapsed;
            ReloadStaleFormPages();
            return;
        }
        /// <summary>
        /// Records consent, then runs StartLocationService again; this time it passes the consent
        /// check and starts the watcher for the pending tempLocationUrl.
        /// </summary>
        private void AllowGps_Click(object sender, RoutedEventArgs e)
        {
            HidePopup();
            isGpsAllowed = "true";
            StartLocationService(GeoPositionAccuracy.High);
        }
        /// <summary>
        /// Following the privacy link abandons the pending location request and opens the policy
        /// page under the localized base URL.
        /// </summary>
        private void PrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            HidePopup();
            tempLocationUrl = null;
            webViewLoadingImg.Visibility = Visibility.Collapsed;
            progressBarPanel.Visibility = Visibility.Collapsed;
            String newUrl = getLocalizedBaseUrl() + privacyPolicySuffix;
            webView.Navigate(new Uri(newUrl, UriKind.Absolute));
        }
        /// <summary>
        /// Builds a full-screen consent dialog in code, sized to the root visual. The grid has five
        /// rows (header, body, privacy link, a star-sized spacer and the buttons) and two auto
        /// columns. The text rows span both columns, and Allow and Cancel split the last row.
        /// </summary>
        private void PopupForGps()
        {

            // Don't popup the prompt if there's a Popup already being displayed
            if (gpsPrompt != null && gpsPrompt.IsOpen)
            {
                return;
            }
            // Every width below derives from this size; each button gets half the width minus 20,
            // so on a 480-wide screen each button is 220 wide.
            Size popupSize = Application.Current.RootVisual.RenderSize;
            Grid gpsPromptContent = new Grid();
            gpsPromptContent.ShowGridLines = false;
            gpsPromptContent.Margin = new Thickness(0);
            gpsPromptContent.RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto  } );
            gpsPromptContent.RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto  } );
            gpsPromptContent.RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto  } );
            // This row has the default star height, so it absorbs the leftover space and pushes
            // the buttons to the bottom.
            gpsPromptContent.RowDefinitions.Add( new RowDefinition { } );
            gpsPromptContent.RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto } );
            gpsPromptContent.Background = new SolidColorBrush(Colors.Black);
            ColumnDefinition column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            gpsPromptContent.ColumnDefinitions.Add(column);
            ColumnDefinition column1 = new ColumnDefinition();
            column1.Width = GridLength.Auto;
            gpsPromptContent.ColumnDefinitions.Add(column1);

            double fontHeader = 48;
            double fontBody = 24;

            TextBlock promptHeader = new TextBlock();
            promptHeader.Text = AppResources.gps_prompt_header;
            promptHeader.FontSize = fontHeader;
            promptHeader.Width = popupSize.Width - 40;
            promptHeader.MaxHeight = popupSize.Height / 3 + 50;
            promptHeader.HorizontalAlignment = HorizontalAlignment.Left;
            promptHeader.Foreground = new SolidColorBrush(Colors.White);
            promptHeader.TextWrapping = TextWrapping.Wrap;
            promptHeader.Margin = new Thickness(20, 60, 20, 20);
            Grid.SetRow(promptHeader, 0);
			Grid.SetColumn(promptHeader, 0);
			Grid.SetColumnSpan(promptHeader, 2);
			
            TextBlock promptBody = new TextBlock();
            promptBody.Width = popupSize.Width - 40;
            promptBody.MaxHeight = popupSize.Height / 2;
            promptBody.LineHeight = fontBody;
            promptBody.Text = AppResources.gps_prompt_body;
            promptBody.FontSize = fontBody;
            promptBody.HorizontalAlignment = HorizontalAlignment.Left;
            promptBody.Foreground = new SolidColorBrush(Colors.White);
            promptBody.TextWrapping = TextWrapping.Wrap;
            promptBody.Margin = new Thickness(20);
            Grid.SetRow(promptBody, 1);
			Grid.SetColumn(promptBody, 0);
			Grid.SetColumnSpan(promptBody, 2);

            HyperlinkButton promptLink = new HyperlinkButton();
            promptLink.Content = AppResources.privacy_policy;
            promptLink.FontSize = fontBody;
            promptLink.Click += new RoutedEventHandler(PrivacyPolicy_Click);
            promptLink.Background = new SolidColorBrush(Colors.Black);
            promptLink.Foreground = new SolidColorBrush(Colors.White);
            promptLink.Margin = new Thickness(8, 20, 8, 20);
            promptLink.HorizontalAlignment = HorizontalAlignment.Left;
            promptLink.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(promptLink, 2);
			Grid.SetColumn(promptLink, 0);
			Grid.SetColumnSpan(promptLink, 2);

            Button promptAllowButton = new Button();
            promptAllowButton.Content = AppResources.allow_button.ToLower();
            promptAllowButton.HorizontalAlignment = HorizontalAlignment.Center;
            promptAllowButton.FontSize = fontBody;
            promptAllowButton.Width = (popupSize.Width / 2) - 20;
            promptAllowButton.Height = 80;
            promptAllowButton.Click += new RoutedEventHandler(AllowGps_Click);
            promptAllowButton.Margin = new Thickness(10);
            promptAllowButton.Background = new SolidColorBrush(Colors.Black);
            promptAllowButton.Foreground = new SolidColorBrush(Colors.White);
            Grid.SetRow(promptAllowButton, 4);
            Grid.SetColumn(promptAllowButton, 0);

            Button promptCancelButton = new Button();
            promptCancelButton.HorizontalAlignment = HorizontalAlignment.Center;
            promptCancelButton.Content = AppResources.cancel_button.ToLower();
            promptCancelButton.FontSize = fontBody;
            promptCancelButton.Width = (popupSize.Width / 2) - 20;
            promptCancelButton.Height = 80;
            promptCancelButton.Click += new RoutedEventHandler(CancelGps_Click);
            promptCancelButton.Margin = new Thickness(10);
            promptCancelButton.Background = new SolidColorBrush(Colors.Black);
            promptCancelButton.Foreground = new SolidColorBrush(Colors.White);
            Grid.SetRow(promptCancelButton, 4);
            Grid.SetColumn(promptCancelButton, 1);

            
            gpsPromptContent.Width = popupSize.Width;
            gpsPromptContent.Height = popupSize.Height;
            gpsPromptContent.Children.Add(promptHeader);
            gpsPromptContent.Children.Add(promptBody);
            gpsPromptContent.Children.Add(promptLink);
            gpsPromptContent.Children.Add(promptAllowButton);
            gpsPromptContent.Children.Add(promptCancelButton);
            

            // gpsPrompt stays non-null while the dialog is shown; HidePopup resets it to null,
            // which OnGps_BackKeyPress relies on.
            gpsPrompt = new Popup();
            gpsPrompt.Child = gpsPromptContent;
            gpsPrompt.Width = popupSize.Width;
            gpsPrompt.Height = popupSize.Height;
            gpsPrompt.VerticalOffset = 0;
            gpsPrompt.HorizontalOffset = 0;
            gpsPrompt.IsOpen = true;

            // Attempts to isolate the popup from the rest of the display
            ApplicationBar.IsVisible = false;
            SystemTray.IsVisible = false;

            // The back key is hooked on the frame's current page content so that it dismisses the
            // dialog instead of navigating.
            if (Application.Current.RootVisual != null)
            {
                 ((PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content).BackKeyPress += OnGps_BackKeyPress;
            }
        }
        
        /// <summary>
        /// Navigates to a URL that still contains the APP_LNG/APP_LAT placeholders.
        /// webView_Navigating cancels that navigation and starts a GPS lookup, and
        /// MyPositionChanged later opens the filled-in URL.
        /// </summary>
        private void NearMeNow()
        {
            if (!CheckInternetConnection())
            {
                return;
            }
            String newUrl = getLocalizedBaseUrl() + "MobileLocation?longitude=APP_LNG&latitude=APP_LAT&goTo=MobileRestaurants";
            webView.Navigate(new Uri(newUrl, UriKind.Absolute));

        }

        /// <summary>
        /// Opens the member saves page under the localized base URL, if a network is available.
        /// </summary>
        private void MySaves()
        {
            if (!CheckInternetConnection())
            {
                return;
            }
            String newUrl = getLocalizedBaseUrl() + "MemberProfile-cmv";
            webView.Navigate(new Uri(newUrl, UriKind.Absolute));
        }

        /// <summary>
        /// Every site check in this page compares against this prefix, so a URL with a different
        /// scheme or host is treated as external.
        /// </summary>
        private string getLocalizedBaseUrl()
        {
            return "http://" + AppResources.TA_BASE_URL + "/";

        }
        /// <summary>
        /// Handles window.external.notify calls from pages. The call is ignored unless the web
        /// view's source starts with the localized base URL, compared case-insensitively. The value
        /// is then routed by its prefix, and any exception is swallowed.
        /// </summary>
        private void phone_ScriptNotify(object sender, NotifyEventArgs e)
        {

            try
            {
                Uri sourceUri = webView.Source;
                if (sourceUri == null || !sourceUri.IsAbsoluteUri
                    || !sourceUri.ToString().StartsWith(getLocalizedBaseUrl(), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                // An identical consecutive value is dropped once and the memory is cleared. If the
                // same value arrives three times in a row, it is handled, then ignored, then
                // handled again.
                if (e.Value != null && e.Value.Equals(curMsgBoxValue))
                {
                    curMsgBoxValue = null;
                    return;
                }
                curMsgBoxValue = e.Value;

                // "maps:" values are passed unchanged to the browser task; "tel:" and "mailto:"
                // values have their scheme removed before they go to the phone or email task.
                if (e.Value.StartsWith("maps:"))
                {
                    WebBrowserTask webBrowserTask = new WebBrowserTask();
                    webBrowserTask.URL = e.Value;
                    webBrowserTask.Show();
                }
                else if (e.Value.StartsWith("tel:"))
                {
                    PhoneCallTask phoneCallTask = new PhoneCallTask();
                    string phoneNumber = e.Value.Substring("tel:".Length);
                    phoneCallTask.PhoneNumber = phoneNumber;
                    phoneCallTask.Show();
                }
                else if (e.Value.StartsWith("mailto:"))
                {
                    EmailComposeTask emailcomposeTask = new EmailComposeTask();
                    string emailAddress = e.Value.Substring("mailto:".Length);
                    string emailSubject="";
                    // Only a "?subject=" query is recognized. "mailto:X?subject=Y" gives the
                    // recipient X and the subject Y, and with no query the whole remainder is used
                    // as the recipient.
                    int ix = emailAddress.IndexOf("?subject=");
                    if (ix >= 0)
                    {
                        emailSubject = emailAddress.Substring(ix + "?subject=".Length);
                        emailAddress = emailAddress.Substring(0, ix);
                    }
                    emailcomposeTask.To = emailAddress;
                    if (!emailSubject.Equals("")) {
                        emailcomposeTask.Subject = emailSubject;
                    }
                    emailcomposeTask.Show();
                }
                else
                {
                    // Any value without a recognized prefix is shown as the text of a message box.
                    MessageBox.Show(e.Value);
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Starts the initial load of the launcher page, using the current formatting culture name
        /// as the language parameter. The loading image stays up until LoadCompleted sees a
        /// successful load.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!CheckInternetConnection())
            {
                return;
            }
            // default loadup
            String newUrl = getLocalizedBaseUrl() + launcherSuffix + System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            webView.Navigate(new Uri(newUrl, UriKind.Absolute));
        }

        /// <summary>
        /// After a location request is cancelled or fails, a current hotels, restaurants or
        /// attractions page is reloaded from currentUrl; other pages are left as they are.
        /// </summary>
        private void ReloadStaleFormPages()
        {
            if (currentUrl != null)
            {
                if (currentUrl.Contains("/Hotels") || currentUrl.Contains("/Restaurants") || currentUrl.Contains("/Attractions"))
                {
                    webView.Navigate(new Uri(currentUrl, UriKind.Absolute));
                }
            }
        }

        /// <summary>
        /// Without consent ("true"), this only shows the popup, and AllowGps_Click calls back in
        /// afterwards. With consent, it returns early if a watcher already exists, so at most one
        /// lookup runs at a time.
        /// </summary>
        private void StartLocationService(GeoPositionAccuracy accuracy)
        {

            if (isGpsAllowed == null || !isGpsAllowed.Equals("true"))
            {
                PopupForGps();
                return;
            }
            // don't run multiple watchers simultaneously
            if (watcher != null)
            {
                return;
            }

            // create new instance of GeoCoordinateWatcher
            watcher = new GeoCoordinateWatcher(accuracy);

            // check permissions
            if (watcher.Permission != GeoPositionPermission.Granted)
            {
                // If the platform denies location access, the pending request is abandoned, the
                // error is shown, and the watcher is released so a later request can create a new
                // one.
                tempLocationUrl = null;
                webViewLoadingImg.Visibility = Visibility.Collapsed;
                progressBarPanel.Visibility = Visibility.Collapsed;
                MessageBox.Show(AppResources.gps_error_1, AppResources.gps_error_title_1, MessageBoxButton.OK);
                watcher.Dispose();
                watcher = null;
                ReloadStaleFormPages();
                return;
            }
            
            // Position updates are raised only after moving at least 20 meters; since the watcher
            // stops after the first fix, this mostly affects that first report.
            watcher.MovementThreshold = 20;
            
            // Both events can arrive off the UI thread, so each handler marshals its work to the
            // dispatcher before touching controls or fields.
            watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);
            watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(watcher_PositionChanged);
            
            watcher.Start();
        }

        private void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {

            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                MyStatusChanged(e);
            });

        }

        /// <summary>
        /// Only Disabled needs action: the pending URL is dropped and the watcher is stopped and
        /// released. The error message is shown only while watcher is still set, so a second
        /// Disabled event after cleanup stays silent.
        /// </summary>
        private void MyStatusChanged(GeoPositionStatusChangedEventArgs e)
        {

            switch (e.Status)
            {
                case GeoPositionStatus.Disabled:
                    tempLocationUrl = null;
                    if (watcher != null)
                    {
                        watcher.Stop();
                        watcher.Dispose();
                    }
                    webViewLoadingImg.Visibility = Visibility.Collapsed;
                    progressBarPanel.Visibility = Visibility.Collapsed;
                    if (watcher != null)
                    {
                        MessageBox.Show(AppResources.gps_error_1, AppResources.gps_error_title_1, MessageBoxButton.OK);
                    }
                    ReloadStaleFormPages();
                    watcher = null;
                    break;
                case GeoPositionStatus.Ready:
                case GeoPositionStatus.Initializing:
                case GeoPositionStatus.NoData:
                    break;
            }
        }

        void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {

            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                MyPositionChanged(e);
            });
        }

        private void MyPositionChanged(GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            
            // Coordinates are formatted with six decimals and the invariant culture, so the URL
            // always uses a dot as the decimal separator; 48.8566 becomes "48.856600" even under a
            // comma-decimal culture.
            String Latitude = e.Position.Location.Latitude.ToString("0.000000",
            CultureInfo.InvariantCulture.NumberFormat);
            String Longitude = e.Position.Location.Longitude.ToString("0.000000",
            CultureInfo.InvariantCulture.NumberFormat);
           
            // The placeholders are filled in and the page is opened once; tempLocationUrl is then
            // cleared so a later fix does not navigate again.
            if (tempLocationUrl != null)
            {
                tempLocationUrl = tempLocationUrl.Replace("APP_LAT", Latitude);
                tempLocationUrl = tempLocationUrl.Replace("APP_LNG", Longitude);
                webView.Navigate(new Uri(tempLocationUrl, UriKind.Absolute));
                tempLocationUrl = null;
            }
            // The watcher is stopped after the first fix whether or not a URL was waiting, which
            // makes every lookup a one-shot request.
            if (watcher != null)
            {
                watcher.Stop();
                watcher.Dispose();
                watcher = null;
            }
        }

 
        /// <summary>
        /// Entry point for any navigation whose URL contains the placeholders, whether it comes
        /// from a page link or from NearMeNow.
        /// </summary>
        private void HandleGPSLookup(string uri)
        {
            
            tempLocationUrl = uri;
            StartLocationService(GeoPositionAccuracy.High);
        }

        /// <summary>
        /// Called from LoadCompleted when the first successful load finishes. It builds the Home
        /// and Nearby buttons, then adds the saves button unless the page has already disabled it,
        /// and enables both orientations.
        /// </summary>
        private void BuildApplicationBar()
        {
            ApplicationBar = new ApplicationBar();

            ApplicationBarIconButton homeButton = new ApplicationBarIconButton(new Uri("/Images/iphone_home.png", UriKind.Relative));
            homeButton.Text = AppResources.home_button;
            homeButton.Click += new EventHandler(HomeButton_Click);
            ApplicationBar.Buttons.Add(homeButton);

            ApplicationBarIconButton nearbyButton = new ApplicationBarIconButton(new Uri("/Images/iphone_cross.png", UriKind.Relative));
            nearbyButton.Text = AppResources.nearby_button;
            nearbyButton.Click += new EventHandler(NearbyButton_Click);
            ApplicationBar.Buttons.Add(nearbyButton);

            AddMySavesButton();

            SupportedOrientations = SupportedPageOrientation.Landscape | SupportedPageOrientation.Portrait;
        }




        private void goHomeTopButton_Click(object sender, RoutedEventArgs e)
        {
            GoHome();
        }
        private void HomeButton_Click(object sender, EventArgs e)
        {
            GoHome();
        }


        private void NearbyButton_Click(object sender, EventArgs e)
        {

            NearMeNow();
        }


        private void MySavesButton_Click(object sender, EventArgs e)
        {

            MySaves();
        }

        /// <summary>
        /// Adds the saves button only when it is not already on the bar and the page has not asked
        /// to hide it; this makes repeated calls from CheckIfDynamicMenuBarItemsDisabled harmless.
        /// </summary>
        private void AddMySavesButton()
        {
            if (mySavesButton == null && !shouldDisableSaves)
            {
                mySavesButton = new ApplicationBarIconButton(new Uri("/Images/appbar.favs.rest.png", UriKind.Relative));
                mySavesButton.Text = AppResources.my_saves;
                mySavesButton.Click += new EventHandler(MySavesButton_Click);
                ApplicationBar.Buttons.Add(mySavesButton);
            }
        }

        /// <summary>
        /// Shows progress for every navigation and diverts placeholder URLs to the GPS flow.
        /// Nothing is pushed here; pushing happens in LoadCompleted. This handler only removes a
        /// stale results page so that the coming push replaces it.
        /// </summary>
        private void webView_Navigating(object sender, NavigatingEventArgs e)
        {
            progressBarPanel.Value = 0;
            progressBarPanel.Visibility = Visibility.Visible;
            string eventUrl = e.Uri.ToString();
            // The web view never loads a URL that still holds APP_LAT or APP_LNG; the navigation
            // is cancelled, and the GPS flow navigates later with real values.
            if (eventUrl.Contains("APP_LAT") || eventUrl.Contains("APP_LNG"))
            {
                HandleGPSLookup(eventUrl);
                e.Cancel = true;
                return;
            }
            
            if (!isGoingBack)
            {
                // Launcher, /Commerce and /ShowUrl loads are never tracked, and a URL matching
                // both search markers is also skipped.
                if (!eventUrl.Contains("MobileWinphoneLauncher") && !eventUrl.Contains("/Commerce") && !eventUrl.Contains("/ShowUrl"))
                {
                    // if it is a new search, don't add to the stack
                	if (!eventUrl.Contains("mobile/search") || !eventUrl.Contains("torridor"))
                    {
	                    // When the stack is empty, topUrl stays empty, so the results check below
	                    // is false and nothing is popped.
	                    String topUrl = "";
	                    if (navigationStack.Count > 0)
	                    {
	                        Uri pastUri = navigationStack.Peek();
	                        if (pastUri != null )
	                        {
	                            topUrl = pastUri.ToString();
	                        }
	                    }
	                    // The user will want to only have one instance of the mobile/results page in the tracking stack at any time.  That gets
	                    // navigated to from a mobile/search page which recursively calls the url navigated to with the thisisnotaformpostback
	                    // querystring to get the actual search results back.  Thus, we only want to track that initial search page, not all of the
	                    // intermediary pages.
	                    bool resultsPage = topUrl.Contains("mobile/results") && topUrl.Contains("torridor") && eventUrl.Contains("mobile/results") && eventUrl.Contains("torridor");
	
	
	                    // When one results page follows another, the previous one is removed, so
	                    // the stack keeps a single results entry once LoadCompleted pushes the new
	                    // one.
	                    if (resultsPage)
	                    {
	                        navigationStack.Pop();
	                    }
                    }
                    

                }

            }
        }

        private void webView_Navigated(object sender, NavigationEventArgs e)
        {
        }


        /// <summary>
        /// Asks the loaded page, through the taIsSavesDisabled script, whether to hide the saves
        /// button. If the bar does not exist yet, the answer is stored in shouldDisableSaves for
        /// BuildApplicationBar. If the script call throws, the checked flag stays false, so the
        /// next load asks again.
        /// </summary>
        private void CheckIfDynamicMenuBarItemsDisabled(string currentUrl)
        {
            if (hasCheckedForDisabledDynamicMenuBarItems)
            {
                return;
            }
            try
            {
                string isSavesDisabled = (string) webView.InvokeScript("taIsSavesDisabled");
                if (isSavesDisabled != null && isSavesDisabled.Equals("true"))
                {
                    // Before the first successful load there is no app bar, so the decision is
                    // deferred instead of being applied to a button.
                    if (ApplicationBar == null)
                    {
                        this.shouldDisableSaves = true;
                    }
                    else if (mySavesButton != null)
                    {
                        ApplicationBar.Buttons.Remove(mySavesButton);
                        mySavesButton = null;
                    }
                }
                else if (ApplicationBar != null)
                {
                    AddMySavesButton();
                }
                // Set only after the script answered, which limits the check to once per
                // foreground session.
                hasCheckedForDisabledDynamicMenuBarItems = true;

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Validates site pages, finishes the first-load sequence and records history. The order
        /// matters: the error handling can make the loading image visible again, and that image is
        /// what the first-load branch below tests.
        /// </summary>
        private void webView_LoadCompleted(object sender, NavigationEventArgs e)
        {

            bool showPageErrorMessage = false;
            string eventUrl = e.Uri.ToString();
            string isLoadedCheck;
            // Only pages under the localized base URL are expected to define taIsPageLoaded;
            // external pages skip both script calls.
            if (eventUrl.StartsWith(getLocalizedBaseUrl()))
            {
                // Validate that the page we just loaded reports itself as fully loaded
                try
                {
                    // Anything other than "Y", including a missing script that makes the call
                    // throw, counts as a failed load and shows the error message.
                    isLoadedCheck = (string)webView.InvokeScript("taIsPageLoaded");
                    if (isLoadedCheck == null || !isLoadedCheck.Equals("Y"))
                    {
                        MessageBox.Show(AppResources.web_failed_error, AppResources.web_failed_error_title, MessageBoxButton.OK);
                        showPageErrorMessage = true;
                    }
                }
                catch (Exception ex)
                {

                    MessageBox.Show(AppResources.web_failed_error, AppResources.web_failed_error_title, MessageBoxButton.OK);
                    showPageErrorMessage = true;
                }

                CheckIfDynamicMenuBarItemsDisabled(eventUrl);
            }

            // After a failed load, history is cleared and the loading image is shown again, so the
            // next successful load repeats the first-load branch (a pending restart URL or
            // BuildApplicationBar).
            if (showPageErrorMessage)
            {
                // presumes all other page bad navigation is from home or similar safe page:
                this.navigationStack = new Stack<Uri>();
                webViewLoadingImg.Visibility = Visibility.Visible;
            }
            // progress bar out
            progressBarPanel.Visibility = Visibility.Collapsed;

            // On the first successful load, a queued restart URL takes priority: the web view
            // navigates there and the loading image stays up until that page completes. Otherwise
            // the image is hidden and the app bar is built.
            if (!showPageErrorMessage && webViewLoadingImg.Visibility == Visibility.Visible)
            {
                if (pendingRestartUrl != null && !pendingRestartUrl.Equals(""))
                {
                    webView.Navigate(new Uri(pendingRestartUrl, UriKind.Absolute));
                    pendingRestartUrl = "";
                }
                else
                {
                    // Load completed
                    webViewLoadingImg.Visibility = Visibility.Collapsed;
                    BuildApplicationBar();
                }
            }

            // /Commerce and /ShowUrl pages are neither remembered as current nor pushed, so back
            // navigation and the saved state skip them.
            if (!eventUrl.Contains("/Commerce") && !eventUrl.Contains("/ShowUrl"))
            {
                currentUrl = eventUrl;
                if (!isGoingBack)
                {
                    navigationStack.Push(e.Uri);
                }
            }
            // Reset after every load, so only the navigation started by the back key is excluded
            // from history.
            isGoingBack = false;
            return;
        }

        #region Helper methods
        private static string GetVersionNumber()
        {
            try
            {
                Assembly thisAssembly = Assembly.GetExecutingAssembly();
                string splitVersion = thisAssembly.FullName.Split(',')[1].Split('=')[1];
                string defZeroVersion = ".0.0";
                if (splitVersion.EndsWith(defZeroVersion))
                {
                    splitVersion = splitVersion.Substring(0, splitVersion.LastIndexOf(defZeroVersion));
                }

                return splitVersion;
            }
            catch (Exception ex)
            {
                // Used if the full name cannot be split as expected.
                return "1.2";
            }
        }

        /// <summary>
        /// Returns false and shows the load-failure message when no network is available. Callers
        /// skip their navigation in that case, and the back stack is cleared because the old
        /// entries cannot be reached.
        /// </summary>
        private bool CheckInternetConnection()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show(AppResources.web_failed_error, AppResources.web_failed_error_title, MessageBoxButton.OK);
                navigationStack = new Stack<Uri>();
                return false;
            }
            return true;
        }
        #endregion
    }
}
