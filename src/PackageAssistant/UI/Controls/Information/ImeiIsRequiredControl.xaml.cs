using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for ImeiIsRequiredControl.xaml
    /// </summary>
    public partial class ImeiIsRequiredControl : BaseInformationUserControl
    {
        public ImeiIsRequiredControl()
        {
            InitializeComponent();
        }
    }
}
