/*
 * Base view model for dialogs, holding a flag that defaults to true, a close command and an
 * overridable current user control.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Base
{
    public class BaseDialogViewModel : PackageAssistantBaseViewModel
    {
        public bool BlurAnotherWindows { get; set; } = true;
        public ICommand CloseCommand { get; set; }
        public virtual UserControl CurrentControl { get; set; }
    }
}
