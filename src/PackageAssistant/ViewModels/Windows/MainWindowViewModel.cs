/*
 * Main window view model that drives the main menu popup, the audio player strip and the support
 * and information windows. The constructor binds commands to the methods below and subscribes to
 * the player manager's media events. The player properties read the manager directly, so these
 * events re-notify the UI. The support command checks a global setting, then restores any open
 * support dialog rather than opening a second one.
 */
using App;
using MVVMBase;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.UI.Base;
using PackageAssistant.UI.Controls.Dialogs;
using PackageAssistant.UI.Windows;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Controls.Dialogs;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Windows
{
    public class MainWindowViewModel : WindowViewModel, IPopupClickawayProvider
    {
        #region Constructors
        public MainWindowViewModel(Window window) : base(window)
        {
            OpenSupportWindowCommand = new MvvmCommand(OpenSupportWindow);
            PopupClickawayCommand = new MvvmCommand(PopupClickaway);
            ShowPAInformationWindowCommand = new MvvmCommand(ShowPAInformationWindow);

            // The menu reuses the CloseCommand this view model already exposes, so closing from
            // the menu runs the same command.
            MainMenuControlViewModel = new()
            {
                CloseCommand = CloseCommand
            };

            // Visibility, running state and item name are computed from the player manager on
            // every read, so these events tell bindings to re-read them; a change of playing media
            // can also change visibility.
            ServiceLocator.PlayerManager.MediaChanged += (s, e) => OnPropertyChanged(nameof(IsPlayerVisible));
            ServiceLocator.PlayerManager.PlayingMediaChanged += (s, e) => OnPropertyChanged(nameof(IsPlayerRunning), nameof(PlayerMediaItemName), nameof(IsPlayerVisible));

            PlayAudioCommand = new MvvmCommand(_ => ServiceLocator.PlayerManager.StartPlayback());
            StopAudioCommand = new MvvmCommand(_ => ServiceLocator.PlayerManager.StopPlayback());
        }
        #endregion


        #region Properties - Public
        public bool MainMenuVisible { get => GetValue<bool>()!; set => SetValue(value); }

        [DependsOnProperty(nameof(MainMenuVisible))]
        public bool AnyPopupVisible => MainMenuVisible;
        #endregion


        #region Controls - Public Properties
        public MainMenuControlViewModel MainMenuControlViewModel { get; }
        #endregion

        #region Properties - Public
        public string AppNameWithVersion => Localization.AppName + " " + ServiceLocator.SettingManager.CurrentVersion;

        public bool IsPlayerVisible => ServiceLocator.PlayerManager.IsMediaAvailable();

        public bool IsPlayerRunning => ServiceLocator.PlayerManager.PlayingMedia != null;

        /// <summary>
        /// Yields an empty string, not null, when nothing is playing.
        /// </summary>
        public string PlayerMediaItemName => ServiceLocator.PlayerManager.PlayingMedia?.Name ?? string.Empty;
        #endregion

        #region Commands - Public Properties
        public ICommand OpenSupportWindowCommand { get; set; }

        public ICommand PopupClickawayCommand { get; set; }

        public ICommand ShowPAInformationWindowCommand { get; set; }

        public ICommand PlayAudioCommand { get; set; }

        public ICommand StopAudioCommand { get; set; }
        #endregion


        #region Methods - Public
        public async Task OpenSupportWindow(object? executeParam)
        {
            // With support chat disabled in global settings, the user sees the admin-access dialog
            // and no support window is searched for or created.
            if (!ServiceLocator.SettingManager.GlobalSettings.AllowSupportChat)
            {
                await DialogPresenter.ShowAdminAccess();
                return;
            }

            bool supportWindowFound = false;

            //If Support window already exists, restore it.
            foreach (Window w in Application.Current.Windows)
            {
                // Windows are matched by type name and then by the type name of their content, so
                // only a DialogWindow hosting a SupportDialogUserControl counts as the support
                // window.
                if (w.GetType().Name == nameof(DialogWindow))
                {
                    if (((DialogWindow)w).ViewModel.Content.GetType().Name == nameof(SupportDialogUserControl))
                    {
                        supportWindowFound = true;
                        // The loop does not stop at the first match, so every matching support
                        // window is restored and repositioned by its own view model.
                        DialogWindow window = (DialogWindow)w;
                        BaseDialogUserControl supportDialogUserControl = (BaseDialogUserControl)window.ViewModel.Content;

                        //Change window state from Minimized to Normal.
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }
                        ((SupportDialogViewModel)supportDialogUserControl.DataContext).ChangeWindowLocation();
                    }
                }
            }

            if (!supportWindowFound)
            {
                // Reached only when no open support window was found; the new dialog leaves other
                // windows unblurred and keeps the main window as its MainWindow.
                IUIManager uiManager = ServiceLocator.UIManager;

                //Create new Support dialog.
                SupportDialogViewModel svm = new()
                {
                    BlurAnotherWindows = false,
                    Title = Localization.SupportService,
                    MainWindow = Window
                };

                await uiManager.ShowSupportWindow(svm);
            }
        }

        public void PopupClickaway(object? executeParam)
        {
            // The main menu is the only popup that AnyPopupVisible reads, so hiding it clears that
            // state.
            MainMenuVisible = false;
        }

        public async Task ShowPAInformationWindow(object? executeParam)
        {
            await ServiceLocator.UIManager.ShowPAInformationWindow(null);
        }
        #endregion
    }
}
