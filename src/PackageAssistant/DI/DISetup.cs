/*
 * Builds the Autofac container that ServiceLocator and ViewModelLocator resolve from, mapping each
 * service interface to its implementation. CreateContainer collects every registration through
 * RegisterDependencies first and only then calls Build.
 */
using Autofac;
using App;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels;

namespace PackageAssistant.DI
{
    internal class DISetup
    {
        /// <summary>
        /// Creates the container.
        /// </summary>
        /// <returns>The built container.</returns>
        internal IContainer CreateContainer()
        {
            var builder = new ContainerBuilder();

            // RegisterDependencies is virtual, so a subclass can override it to swap or add
            // registrations before Build runs.
            this.RegisterDependencies(builder);

            return builder.Build();
        }

        /// <summary>
        /// Registers the dependencies.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected virtual void RegisterDependencies(ContainerBuilder builder)
        {
            // SingleInstance gives one shared object per container for each interface. That object
            // is created on the first resolve and reused by every later resolve.
            builder.RegisterType<LoggingManager>().As<ILoggingManager>().SingleInstance();
            builder.RegisterType<TaskRunner>().As<ITaskManager>().SingleInstance();
            builder.RegisterType<UIManager>().As<IUIManager>().SingleInstance();
            builder.RegisterType<LocalDriveManager>().As<ILocalDriveManager>().SingleInstance();
            builder.RegisterType<SettingsManager>().As<ISettingManager>().SingleInstance();
            builder.RegisterType<ApkManager>().As<IApkManager>().SingleInstance();
            builder.RegisterType<FiltersManager>().As<IFiltersManager>().SingleInstance();
            builder.RegisterType<CloudStorageManager>().As<ICloudStorageManager>().SingleInstance();
            builder.RegisterType<DeviceManager>().As<IDeviceManager>().SingleInstance();
            builder.RegisterType<AnalyticsReporter>().As<IAnalyticsManager>().SingleInstance();
            builder.RegisterType<BackupManager>().As<IBackupManager>().SingleInstance();
            builder.RegisterType<RecoveryManager>().As<IRecoveryManager>().SingleInstance();
            builder.RegisterType<MarketingManager>().As<IMarketingManager>().SingleInstance();
            builder.RegisterType<UpdateManager>().As<IUpdateManager>().SingleInstance();
            builder.RegisterType<PlayerManager>().As<IPlayerManager>().SingleInstance();
            // Registered as itself with no interface, so it is resolved by the
            // ApplicationViewModel type; it is also one shared instance.
            builder.RegisterType<ApplicationViewModel>().SingleInstance();
        }
    }
}
