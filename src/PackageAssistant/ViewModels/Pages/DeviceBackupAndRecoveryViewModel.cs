/*
 * Builds a backup child and a recovery child for one AndroidDevice and exposes whether either
 * child's control is shown. The parameterless constructor throws, so a device must always be
 * passed in.
 */
using App;
using PackageAssistant.ViewModels.Controls;
using System;

namespace PackageAssistant.ViewModels.Pages
{
    public class DeviceBackupAndRecoveryViewModel : PackageAssistantBaseViewModel
    {
        private readonly AndroidDevice _currentDevice;

        public DeviceBackupAndRecoveryViewModel()
        {
            throw new ArgumentNullException(nameof(_currentDevice));
        }
        public DeviceBackupAndRecoveryViewModel(AndroidDevice backupRecoveryDevice)
        {
            _currentDevice = backupRecoveryDevice;
            // initialize children ViewModels
            BackupViewModel = new BackupViewModel(_currentDevice);
            RecoveryViewModel = new RecoveryViewModel(_currentDevice);

            // subsribe to sub children events
            BackupViewModel.ChangeControlVisible += HandleChangeControlVisible;
            // Both children share one handler, so a visibility change in either refreshes the
            // combined flag.
            RecoveryViewModel.ChangeControlVisible += HandleChangeControlVisible;
        }

        private void HandleChangeControlVisible(object sender, VisibilityEventArgs args)
        {
            // The combined flag is computed and has no setter, so this notification is the only
            // way bindings learn it changed.
            OnPropertyChanged(nameof(IsBackupOrRecoveryControlVisible));
        }

        // properties
        public BackupViewModel BackupViewModel { get => GetValue<BackupViewModel>(); set => SetValue(value); }
        public RecoveryViewModel RecoveryViewModel { get => GetValue<RecoveryViewModel>(); set => SetValue(value); }
        /// <summary>
        /// True if either control is visible, for example backup hidden and recovery shown gives
        /// true.
        /// </summary>
        public bool IsBackupOrRecoveryControlVisible => BackupViewModel.ControlVisible || RecoveryViewModel.ControlVisible;
    }
}
