// Stand-in for the phone's own API (Microsoft.Phone.Controls, .Shell and .Tasks): only the members
// the app calls. The browser also stands in for the site: InvokeScript answers from the phone's
// table of page scripts. What the phone would show is written to standard output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation { Portrait = 1, Landscape = 2 }

    [Flags]
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; }
    }

    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
        public bool Cancel { get; set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value) { Value = value; }
        public string Value { get; }
    }

    public class PhoneApplicationFrame : UIElement
    {
        public PhoneApplicationFrame() { Stubs.Phone.Current.Frame = this; }
        public object Content { get; private set; }
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        internal void Navigate(Uri uri)
        {
            string pageName = uri.OriginalString.TrimStart('/').Replace(".xaml", "");
            // The real frame loads the page's XAML and navigates asynchronously; this stub instead
            // creates the app's class whose name matches the file name and raises Navigated before
            // returning.
            Content = Activator.CreateInstance(Application.Current.GetType().Assembly.GetTypes().First(t => t.Name == pageName));
            Navigated?.Invoke(this, new NavigationEventArgs(uri));
        }
    }

    public class PhoneApplicationPage : FrameworkElement
    {
        private ApplicationBar applicationBar;
        public UIElement Content { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        public ApplicationBar ApplicationBar
        {
            get { return applicationBar; }
            set { applicationBar = value; value.Redraw(); }
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void PressBack(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
            if (!e.Cancel)
            {
                OnBackKeyPress(e);
            }
        }

        internal void OnOrientationChanged(PageOrientation orientation) { OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(orientation)); }
    }

    public class WebBrowser : Control
    {
        public Uri Source { get; private set; }
        /// <summary>
        /// IsScriptEnabled is only stored here, and ScriptNotify is raised on every Notify even
        /// when it is false; the real control runs no page scripts unless scripts are enabled.
        /// </summary>
        public bool IsScriptEnabled { get; set; }
        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationEventArgs> LoadCompleted;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public void Navigate(Uri uri)
        {
            NavigatingEventArgs e = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, e);
            if (e.Cancel)
            {
                return;
            }
            // Nothing is loaded in this stub: Navigated and LoadCompleted come together in one
            // queued step, and no navigation ever fails, whereas the real browser raises
            // LoadCompleted once the page content has loaded.
            Dispatcher.BeginInvoke(() =>
            {
                Source = uri;
                Console.WriteLine("browser: " + uri);
                Navigated?.Invoke(this, new NavigationEventArgs(uri));
                LoadCompleted?.Invoke(this, new NavigationEventArgs(uri));
            });
        }

        public object InvokeScript(string scriptName)
        {
            if (!Stubs.Phone.Current.Scripts.TryGetValue(scriptName, out string answer))
            {
                throw new SystemException("The page has no script " + scriptName);
            }
            return answer;
        }

        internal void Notify(string value) { ScriptNotify?.Invoke(this, new NotifyEventArgs(value)); }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void OnLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void OnClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
        internal void OnActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void OnDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
    }

    public static class SystemTray
    {
        public static bool IsVisible { get; set; }
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton(Uri iconUri) { }
        public string Text { get; set; }
        public event EventHandler Click;
        internal void OnClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBar
    {
        private bool redrawing;

        public ApplicationBar() { Buttons.CollectionChanged += (sender, e) => Redraw(); }
        public ObservableCollection<ApplicationBarIconButton> Buttons { get; } = new ObservableCollection<ApplicationBarIconButton>();
        public bool IsVisible { get; set; } = true;

        internal void Redraw()
        {
            if (redrawing)
            {
                return;
            }
            redrawing = true;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                redrawing = false;
                Console.WriteLine("app bar: " + string.Join(", ", Buttons.Select(b => b.Text)));
            });
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public string URL { get; set; }
        public void Show() { Console.WriteLine("task: open " + URL); }
    }

    public class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public void Show() { Console.WriteLine("task: call " + PhoneNumber); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public void Show() { Console.WriteLine("task: email " + To + (Subject == null ? "" : ", subject " + Subject)); }
    }
}
