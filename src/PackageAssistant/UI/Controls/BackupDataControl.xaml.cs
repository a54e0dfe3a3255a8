using System.Windows.Controls;

namespace PackageAssistant.UI.Controls 
{
    /// <summary>
    /// Interaction logic for BackupDataControl.xaml
    /// </summary>
    public partial class BackupDataControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="BackupDataControl"/> class.
        /// </summary>
        public BackupDataControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
