using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for YesOrNoControl.xaml
    /// </summary>
    public partial class YesOrNoControl : BaseInformationUserControl
    {
        public YesOrNoControl()
        {
            InitializeComponent();
        }
    }
}
