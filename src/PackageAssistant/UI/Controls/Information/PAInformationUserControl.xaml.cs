/*
 * Code-behind for an information view built on BaseInformationUserControl; the constructor only
 * loads its XAML-defined content.
 */
using PackageAssistant.UI.Base;

using System.Windows;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for PAInformationUserControl.xaml
    /// </summary>
    public partial class PAInformationUserControl : BaseInformationUserControl
    {
        public PAInformationUserControl()
        {
            // Builds the visual tree declared in the XAML.
            InitializeComponent();
        }
    }
}
