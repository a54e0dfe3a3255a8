/*
 * Code-behind for a dialog built on BaseDialogUserControl; the constructor only loads its XAML
 * content.
 */
using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for UserDialogUserControl.xaml
    /// </summary>
    public partial class UserDialogUserControl : BaseDialogUserControl
    {
        public UserDialogUserControl()
        {
            // Creates the named elements declared in the XAML.
            InitializeComponent();
        }
    }
}
