/*
 * Base view model for information boxes, holding maximum window width and height values and a
 * close command.
 */
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Base
{
    public class BaseInformationBoxViewModel : PackageAssistantBaseViewModel
    {
        public int WindowMaxWidth { get; set; }
        public int WindowMaxHeight { get; set; }
        public ICommand CloseCommand { get; set; }
    }
}
