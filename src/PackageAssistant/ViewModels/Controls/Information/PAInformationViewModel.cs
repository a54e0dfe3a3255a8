/*
 * About-program box. CurrentVersion turns the setting manager's current version into a string on
 * each read.
 */
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Base;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class PAInformationViewModel : BaseInformationBoxViewModel
    {
        public PAInformationViewModel()
        {
            Title = Localization.AboutProgram;
        }

        public string CurrentVersion
        {
            get { return ServiceLocator.SettingManager.CurrentVersion.ToString(); }
        }
    }
}
