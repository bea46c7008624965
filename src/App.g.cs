using Microsoft.Phone.Shell;

namespace TorriDor
{
    public partial class App
    {
        private void InitializeComponent()
        {
            PhoneApplicationService phoneApplicationService = new PhoneApplicationService();
            phoneApplicationService.Launching += Application_Launching;
            phoneApplicationService.Closing += Application_Closing;
            phoneApplicationService.Activated += Application_Activated;
            phoneApplicationService.Deactivated += Application_Deactivated;
        }
    }
}
