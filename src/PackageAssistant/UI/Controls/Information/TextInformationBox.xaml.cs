using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for TextInformationBox.xaml
    /// </summary>
    public partial class TextInformationBox : BaseInformationUserControl
    {
        public TextInformationBox()
        {
            InitializeComponent();
        }
    }
}
