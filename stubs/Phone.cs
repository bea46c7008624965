// Stand-in for the phone itself, the host that the app runs in: it starts the app, runs the UI
// dispatcher, and takes the person's input (taps, the Back and Start keys, turning the phone), the
// location service's reports and what the site's pages answer or notify.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Stubs
{
    public class Phone
    {
        private readonly Dispatcher dispatcher;
        private bool landscape;

        internal static Phone Current;
        internal readonly Dictionary<string, string> Scripts = new Dictionary<string, string> { { "taIsPageLoaded", "Y" }, { "taIsSavesDisabled", "false" } };
        internal readonly List<GeoCoordinateWatcher> Watchers = new List<GeoCoordinateWatcher>();
        internal bool LocationOn = true;
        internal PhoneApplicationFrame Frame;
        internal Popup Popup;

        public Phone()
        {
            Current = this;
            Deployment.Current = new Deployment();
            dispatcher = Deployment.Current.Dispatcher;
        }

        public bool Closed { get; private set; }
        private PhoneApplicationPage Page { get { return (PhoneApplicationPage)Frame.Content; } }
        public WebBrowser Browser { get { return ((Grid)Page.Content).Children.OfType<WebBrowser>().First(); } }

        /// <summary>Starts the app; with the state of a deactivated app that the phone ended, it is activated instead of launched.</summary>
        public void Start(Func<Application> createApp, IDictionary<string, object> resumedState = null)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            createApp();
            if (resumedState == null)
            {
                PhoneApplicationService.Current.OnLaunching();
            }
            else
            {
                foreach (KeyValuePair<string, object> entry in resumedState)
                {
                    PhoneApplicationService.Current.State[entry.Key] = entry.Value;
                }
                PhoneApplicationService.Current.OnActivated();
            }
            Frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Resize();
            Page.OnLoaded();
            Settle();
        }

        /// <summary>Runs what is queued on the UI thread until nothing more comes for a while.</summary>
        public void Settle()
        {
            // Queued UI work runs only here, on the caller's thread, until 100 ms pass with
            // nothing queued; a real phone's UI thread runs its dispatcher queue by itself.
            while (dispatcher.RunNext(100))
            {
            }
        }

        public bool Tap(string text)
        {
            ButtonBase button = ((Grid)(Popup != null ? Popup.Child : Page.Content)).Children.OfType<ButtonBase>()
                .FirstOrDefault(b => text.Equals(b.Content) || text.Equals(b.Name));
            ApplicationBar bar = Popup == null ? Page.ApplicationBar : null;
            ApplicationBarIconButton barButton = bar != null && bar.IsVisible ? bar.Buttons.FirstOrDefault(b => text.Equals(b.Text)) : null;
            if (button != null)
            {
                button.OnClick();
            }
            else if (barButton != null)
            {
                barButton.OnClick();
            }
            else
            {
                return false;
            }
            Settle();
            return true;
        }

        public void Back()
        {
            CancelEventArgs e = new CancelEventArgs();
            Page.PressBack(e);
            if (!e.Cancel)
            {
                PhoneApplicationService.Current.OnClosing();
                Closed = true;
            }
            Settle();
        }

        public void Turn()
        {
            PageOrientation orientation = landscape ? PageOrientation.Portrait : PageOrientation.Landscape;
            if ((Page.SupportedOrientations & (SupportedPageOrientation)orientation) == 0)
            {
                return;
            }
            landscape = !landscape;
            Resize();
            Page.OnOrientationChanged(orientation);
            Settle();
        }

        public void Gps(double latitude, double longitude)
        {
            LocationOn = true;
            foreach (GeoCoordinateWatcher watcher in Watchers)
            {
                watcher.OnStatusChanged(GeoPositionStatus.Ready);
                watcher.OnPositionChanged(new GeoCoordinate(latitude, longitude));
            }
            Settle();
        }

        public void GpsOff()
        {
            LocationOn = false;
            foreach (GeoCoordinateWatcher watcher in Watchers)
            {
                watcher.OnStatusChanged(GeoPositionStatus.Disabled);
            }
            Settle();
        }

        /// <summary>The site's page script NAME now answers VALUE, or is gone when VALUE is null.</summary>
        public void Script(string name, string value)
        {
            if (value == null)
            {
                Scripts.Remove(name);
            }
            else
            {
                Scripts[name] = value;
            }
        }

        public void Notify(string value)
        {
            Browser.Notify(value);
            Settle();
        }

        public void StartKey()
        {
            PhoneApplicationService.Current.OnDeactivated();
            Settle();
        }

        public void Return()
        {
            PhoneApplicationService.Current.OnActivated();
            Settle();
        }

        private void Resize()
        {
            Size screen = landscape ? new Size(800, 480) : new Size(480, 800);
            Frame.RenderSize = screen;
            Page.ActualWidth = screen.Width;
            Page.ActualHeight = screen.Height;
        }
    }
}
