/*
 * Code-behind for an information view built on BaseInformationUserControl; its constructor only
 * loads the XAML-defined content.
 */
using PackageAssistant.UI.Base;

using System.Windows;
using System.Windows.Controls;

namespace PackageAssistant.UI.Controls.Information
{
    /// <summary>
    /// Interaction logic for ApkInformationUserControl.xaml
    /// </summary>
    public partial class ApkInformationUserControl : BaseInformationUserControl
    {
        public ApkInformationUserControl()
        {
            // Builds the visual tree declared in the XAML.
            InitializeComponent();
        }
    }
}
