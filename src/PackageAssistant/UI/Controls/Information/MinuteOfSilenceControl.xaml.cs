using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for MinuteOfSilenceControl.xaml
    /// </summary>
    public partial class MinuteOfSilenceControl : BaseInformationUserControl
    {
        public MinuteOfSilenceControl()
        {
            InitializeComponent();
        }
    }
}
