/*
 * Exposes the application's Autofac container statically, with one property per service interface
 * that resolves the service on every read. Container must be assigned the built container before
 * any of these properties is read. DISetup registers every service as a single instance, so
 * repeated reads return the same object instead of creating new ones.
 */
using Autofac;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels;

namespace PackageAssistant.DI
{
    public static class ServiceLocator
    {
        /// <summary>
        /// Gets or sets the DI container used by the application
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        public static IContainer Container { get; set; }

        /// <summary>
        /// Each property resolves at call time and caches nothing, so if Container is replaced,
        /// later reads come from the new container.
        /// </summary>
        public static ILocalDriveManager LocalDriveManager => Container.Resolve<ILocalDriveManager>();
        public static ILoggingManager LoggingManager => Container.Resolve<ILoggingManager>();
        public static ITaskManager TaskManager => Container.Resolve<ITaskManager>();
        public static IUIManager UIManager => Container.Resolve<IUIManager>();
        public static ISettingManager SettingManager => Container.Resolve<ISettingManager>();
        public static ICloudStorageManager CloudStorageManager => Container.Resolve<ICloudStorageManager>();
        public static IFiltersManager FiltersManager => Container.Resolve<IFiltersManager>();
        public static IAnalyticsManager AnalyticsManager => Container.Resolve<IAnalyticsManager>();
        public static IApkManager ApkManager => Container.Resolve<IApkManager>();
        public static IDeviceManager DeviceManager => Container.Resolve<IDeviceManager>();
        public static IBackupManager BackupManager => Container.Resolve<IBackupManager>();
        public static IRecoveryManager RecoveryManager => Container.Resolve<IRecoveryManager>();
        public static IMarketingManager MarketingManager => Container.Resolve<IMarketingManager>();
        public static IUpdateManager UpdateManager => Container.Resolve<IUpdateManager>();
        public static IPlayerManager PlayerManager => Container.Resolve<IPlayerManager>();

        /// <summary>
        /// Resolved by its concrete class, which matches DISetup registering ApplicationViewModel
        /// without an interface.
        /// </summary>
        public static ApplicationViewModel MainApplicationViewModel => Container.Resolve<ApplicationViewModel>();
    }
}
