/*
 * Code-behind for a dialog built on BaseDialogUserControl; its constructor only loads the
 * XAML-defined content.
 */
using PackageAssistant.UI.Base;

namespace PackageAssistant.UI.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for GeoActivityQrDialogUserControl.xaml
    /// </summary>
    public partial class GeoActivityQrDialogUserControl : BaseDialogUserControl
    {
        public GeoActivityQrDialogUserControl()
        {
            // Builds the visual tree declared in the XAML, so named elements exist once the
            // constructor returns.
            InitializeComponent();
        }
    }
}
