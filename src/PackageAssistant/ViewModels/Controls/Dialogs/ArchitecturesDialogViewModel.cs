/*
 * Backs a dialog that lists every APK from the APK manager. When the view assigns the window, the
 * setter switches it to manual sizing at a fixed 900 by 600.
 */
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Base;
using System.Collections.Generic;
using System.Windows;

namespace PackageAssistant.ViewModels.Controls.Dialogs
{
    public class ArchitecturesDialogViewModel : BaseDialogViewModel
    {
        public ArchitecturesDialogViewModel()
        {
            Title = Localization.ArchitecturesInformation;
        }

        /// <summary>
        /// Calls the APK manager on every read; nothing is cached in this class.
        /// </summary>
        public IReadOnlyCollection<Apk> Apks => ServiceLocator.ApkManager.GetAllApks();

        public override Window Window
        {
            get => base.Window;
            set
            {
                // The base window is assigned first because the Window getter returns it, so the
                // sizing lines below act on the new window.
                base.Window = value;
                Window.SizeToContent = SizeToContent.Manual;
                Window.Width = 900;
                Window.Height = 600;
            }
        }
    }
}
