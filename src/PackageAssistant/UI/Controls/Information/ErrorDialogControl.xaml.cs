using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for ErrorDialogControl.xaml
    /// </summary>
    public partial class ErrorDialogControl : BaseInformationUserControl
    {
        public ErrorDialogControl()
        {
            InitializeComponent();
        }
    }
}
