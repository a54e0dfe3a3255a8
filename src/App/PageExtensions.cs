/*
 * Maps between ApplicationPage values and page objects in both directions: CreatePage builds the
 * page for a value, and GetApplicationPage finds the value for an existing page.
 */
using PackageAssistant.Data.Enums;
using PackageAssistant.UI.Pages;
using PackageAssistant.ViewModels.Pages;

namespace App
{
    public static class PageExtensions
    {
        public static BasePage CreatePage(this ApplicationPage page, object pageSettings = null)
        {
            // pageSettings is cast with as, so a settings object of the wrong type reaches the
            // constructor as null; Device takes an AndroidDevice rather than a view model, and an
            // unmatched value returns null.
            switch (page)
            {
                case ApplicationPage.ChangePassword:
                    return new ChangePasswordPage(pageSettings as ChangePasswordViewModel);

                case ApplicationPage.Login:
                    return new LoginPage(pageSettings as LoginViewModel);

                case ApplicationPage.NoDevices:
                    return new NoDevicesPage(pageSettings as NoDevicesPageViewModel);

                case ApplicationPage.Device:
                    return new DevicePage(pageSettings as AndroidDevice);

                case ApplicationPage.RecoverPassword:
                    return new RecoverPasswordPage(pageSettings as RecoverPasswordViewModel);
                default:
                    return null;
            }
        }

        public static ApplicationPage GetApplicationPage(
          this BasePage page)
        {
            if (page is LoginPage)
                return ApplicationPage.Login;

            if (page is ChangePasswordPage)
                return ApplicationPage.ChangePassword;

            if (page is NoDevicesPage)
                return ApplicationPage.NoDevices;

            if (page is DevicePage)
                return ApplicationPage.Device;

            if (page is RecoverPasswordPage)
                return ApplicationPage.RecoverPassword;

            // Any page not matched above, including null, maps to Login.
            return ApplicationPage.Login;
        }
    }
}
