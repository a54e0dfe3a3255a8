using System.Windows.Controls;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBox : UserControl
    {
        public MessageBox()
        {
            InitializeComponent();
        }
    }
}
