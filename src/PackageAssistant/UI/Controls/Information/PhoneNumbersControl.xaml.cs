using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for PhoneNumbersControl.xaml
    /// </summary>
    public partial class PhoneNumbersControl : BaseInformationUserControl
    {
        public PhoneNumbersControl()
        {
            InitializeComponent();
        }
    }
}
