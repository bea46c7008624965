// Stand-in for the phone's Silverlight runtime (System.Windows and its Controls, Primitives, Media,
// Shapes, Navigation and Threading namespaces): only the members the app calls. Nothing is drawn;
// what the phone would show is written to standard output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Stubs;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center }
    public enum VerticalAlignment { Top }
    public enum TextWrapping { Wrap }
    public enum MessageBoxButton { OK }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }

    public struct Thickness
    {
        /// <summary>
        /// Both constructors drop their values, so a Thickness in this stub carries no sizes.
        /// </summary>
        public Thickness(double uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { }
    }

    public struct GridLength
    {
        public static GridLength Auto { get; } = new GridLength();
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class ApplicationUnhandledExceptionEventArgs : EventArgs { }

    public class Deployment
    {
        public static Deployment Current { get; internal set; }
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        /// <summary>
        /// RootVisual is only stored, and the stub never raises UnhandledException.
        /// </summary>
        public UIElement RootVisual { get; set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
    }

    public class UIElement
    {
        public Dispatcher Dispatcher { get; } = Deployment.Current.Dispatcher;
        public Visibility Visibility { get; set; }
        public Size RenderSize { get; internal set; }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MaxHeight { get; set; }
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public event RoutedEventHandler Loaded;
        internal void OnLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Both overloads print and return at once; the real message box waits for the person to
        /// dismiss it and returns which button was pressed.
        /// </summary>
        public static void Show(string messageBoxText) { Console.WriteLine("message: " + messageBoxText); }
        public static void Show(string messageBoxText, string caption, MessageBoxButton button) { Console.WriteLine("message: " + caption + ": " + messageBoxText); }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        /// <summary>
        /// Work is only queued here and runs when the phone calls RunNext; unlike the real
        /// BeginInvoke, no operation object is returned.
        /// </summary>
        public void BeginInvoke(Action a) { queue.Add(a); }

        internal bool RunNext(int millisecondsTimeout)
        {
            if (!queue.TryTake(out Action a, millisecondsTimeout))
            {
                return false;
            }
            a();
            return true;
        }
    }
}

namespace System.Windows.Media
{
    public struct Color { }

    public static class Colors
    {
        public static Color Black { get; } = new Color();
        public static Color White { get; } = new Color();
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Controls
{
    public class RowDefinition { public GridLength Height { get; set; } }
    public class ColumnDefinition { public GridLength Width { get; set; } }

    public class Grid : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public bool ShowGridLines { get; set; }
        public Brush Background { get; set; }
        /// <summary>
        /// These attached setters ignore their values, so no row, column or span is recorded.
        /// </summary>
        public static void SetRow(FrameworkElement element, int value) { }
        public static void SetColumn(FrameworkElement element, int value) { }
        public static void SetColumnSpan(FrameworkElement element, int value) { }
    }

    public class Control : FrameworkElement
    {
        public double FontSize { get; set; }
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : Primitives.ButtonBase { }
    public class HyperlinkButton : Primitives.ButtonBase { }
    public class Image : FrameworkElement { }
    public class ProgressBar : Control { public double Value { get; set; } }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public double LineHeight { get; set; }
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void OnClick() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class Popup : FrameworkElement
    {
        private bool isOpen;
        public UIElement Child { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                Phone.Current.Popup = value ? this : null;
                if (value)
                {
                    IEnumerable<string> texts = ((Grid)Child).Children.Select(c => c is TextBlock t ? t.Text : ((ContentControl)c).Content.ToString());
                    Console.WriteLine("prompt: " + string.Join(" | ", texts));
                }
            }
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs { }
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
