using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using App;
using Autofac;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.DI;
using Server;
using Xunit;

namespace PackageAssistant.Tests
{
    /// <summary>
    /// The program's data folders go to a fresh temporary folder, its container is the program's
    /// own (DISetup), and the back office (with the Google APIs) is stubs/Server on a free loopback port.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "pa-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Initialize()
        {
            Directory.CreateDirectory(DataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            ServiceLocator.Container = new NonWindowsSetup().CreateContainer();
        }

        // The program's registrations of the services that load no WPF type.
        private sealed class NonWindowsSetup : DISetup
        {
            protected override void RegisterDependencies(ContainerBuilder builder)
            {
                builder.RegisterType<LoggingManager>().As<ILoggingManager>().SingleInstance();
                builder.RegisterType<LocalDriveManager>().As<ILocalDriveManager>().SingleInstance();
                builder.RegisterType<SettingsManager>().As<ISettingManager>().SingleInstance();
                builder.RegisterType<CloudStorageManager>().As<ICloudStorageManager>().SingleInstance();
                builder.RegisterType<AnalyticsReporter>().As<IAnalyticsManager>().SingleInstance();
                builder.RegisterType<MarketingManager>().As<IMarketingManager>().SingleInstance();
                builder.RegisterType<RecoveryManager>().As<IRecoveryManager>().SingleInstance();
            }
        }
    }

    public sealed class BackOfficeFixture : IDisposable
    {
        public BackOfficeFixture()
        {
            App = BackOfficeServer.Create("http://127.0.0.1:0");
            App.StartAsync().GetAwaiter().GetResult();
            Url = App.Urls.First();
            AppSettings.Settings.MarketHost = Url;
            AppSettings.Settings.PackageAssistantHost = Url;
            AppSettings.Settings.OnlineCheckUrl = Url + "/generate_204";
            AppSettings.Settings.GoogleApisHost = Url;
        }

        public Microsoft.AspNetCore.Builder.WebApplication App { get; }

        public string Url { get; }

        public BackOfficeState State => (BackOfficeState)App.Services.GetService(typeof(BackOfficeState));

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("back office")]
    public class BackOfficeCollection : ICollectionFixture<BackOfficeFixture> { }
}
