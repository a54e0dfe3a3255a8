using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for EarnMoneyUserControl.xaml
    /// </summary>
    public partial class EarnMoneyUserControl : BaseInformationUserControl
    {
        public EarnMoneyUserControl()
        {
            InitializeComponent();
        }
    }
}
