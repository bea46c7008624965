using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;

namespace TorriDor
{
    public partial class MainPage
    {
        internal Rectangle headerRect;
        internal Button goToHomeTopButton;
        internal WebBrowser webView;
        internal ProgressBar progressBarPanel;
        internal Image webViewLoadingImg;

        private void InitializeComponent()
        {
            headerRect = new Rectangle();
            goToHomeTopButton = new Button { Name = "goToHomeTopButton" };
            webView = new WebBrowser();
            progressBarPanel = new ProgressBar();
            webViewLoadingImg = new Image();
            Grid layoutRoot = new Grid();
            layoutRoot.Children.Add(headerRect);
            layoutRoot.Children.Add(goToHomeTopButton);
            layoutRoot.Children.Add(webView);
            layoutRoot.Children.Add(progressBarPanel);
            layoutRoot.Children.Add(webViewLoadingImg);
            Content = layoutRoot;

            Loaded += PhoneApplicationPage_Loaded;
            OrientationChanged += PhoneApplicationPage_OrientationChanged;
            goToHomeTopButton.Click += goHomeTopButton_Click;
            webView.Navigating += webView_Navigating;
            webView.Navigated += webView_Navigated;
            webView.LoadCompleted += webView_LoadCompleted;
        }
    }
}
