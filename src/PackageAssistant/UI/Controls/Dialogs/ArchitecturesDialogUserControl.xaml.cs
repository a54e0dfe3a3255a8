/*
 * Code-behind for a dialog built on BaseDialogUserControl; its constructor only loads the
 * XAML-defined content.
 */
using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for ArchitecturesDialogUserControl.xaml
    /// </summary>
    public partial class ArchitecturesDialogUserControl : BaseDialogUserControl
    {
        public ArchitecturesDialogUserControl()
        {
            // Builds the visual tree declared in the XAML, so named elements exist once the
            // constructor returns.
            InitializeComponent();
        }
    }
}
