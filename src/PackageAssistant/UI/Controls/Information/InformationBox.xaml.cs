/*
 * Code-behind for an information view built on BaseInformationUserControl; the constructor only
 * loads its XAML content.
 */
using PackageAssistant.UI.Base;

using System.Windows.Controls;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for InformationBox.xaml
    /// </summary>
    public partial class InformationBox : BaseInformationUserControl
    {
        public InformationBox()
        {
            // Builds the visual tree declared in the XAML.
            InitializeComponent();
        }
    }
}
