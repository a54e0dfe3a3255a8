/*
 * Polls for a newer client version, downloads its installer and raises ClientUpdateAvailable once
 * the file's CRC matches; it can also launch the installer elevated. A thread-pool timer runs
 * CheckUpdateCallback at once and then every AppConfig.HalfHourInMilliseconds. A lock-guarded flag
 * makes overlapping ticks return early.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PackageAssistant.Api.Models;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;

namespace App
{
    public class UpdateManager : IUpdateManager
    {
        private readonly ICloudStorageManager cloudStorageManager;
        private readonly ILocalDriveManager localDriveManager;
        private readonly ISettingManager settingManager;
        private readonly ILoggingManager loggingManager;

        /// <summary>
        /// Guards isChecking, since a tick can fire while a slow download from the previous tick is
        /// still running.
        /// </summary>
        private object syncRoot = new object();
        private bool isChecking;
        private Timer checkUpdateTimer;

        public UpdateManager()
        {
            cloudStorageManager = ServiceLocator.CloudStorageManager;
            localDriveManager = ServiceLocator.LocalDriveManager;
            settingManager = ServiceLocator.SettingManager;
            loggingManager = ServiceLocator.LoggingManager;
        }

        public event EventHandler<ClientUpdateEventArgs> ClientUpdateAvailable;

        private ClientUpdateApiModel GetClientUpdateInfo()
        {
            // Locally saved update info wins. The cloud call blocks on Result, so the timer thread
            // waits, and any failure reaches the callback's catch.
            return localDriveManager.LoadClientUpdateInfo() ??
                   cloudStorageManager.GetClientUpdateInfoAsync().Result;
        }

        private bool IsNewerVersion(string versionText)
        {
            var version = new Version(versionText);
            // Compares numerically: current 1.2.0 against "1.10" gives 1.2 < 1.10, so it counts as
            // newer. Malformed text makes the Version constructor throw.
            return settingManager.CurrentVersion.CompareTo(version) < 0;
        }

        private void CheckUpdateCallback(object state)
        {
            lock (syncRoot)
            {
                // A check is already in progress, so this tick does nothing.
                if (isChecking)
                    return;
                isChecking = true;
            }

            try
            {
                var updateInfo = GetClientUpdateInfo();
                if(updateInfo == null || !IsNewerVersion(updateInfo.Version))
                    return;

                var installerPath = cloudStorageManager.DownloadClientInstaller(updateInfo);
                // On a CRC mismatch the timer keeps running, so the next tick downloads and checks
                // again.
                if (updateInfo.Crc != FileChecksum.ComputeFileCrc32(installerPath))
                    return;
                // Stopping before raising the event prevents further ticks from re-announcing the
                // same update.
                StopCheckUpdateTimer();
                ClientUpdateAvailable(this, new ClientUpdateEventArgs(updateInfo));
            }
            catch (Exception ex)
            {
                loggingManager.WriteLocal(new ExceptionDetails(ex, null, nameof(CheckUpdateCallback)), true, 15);
            }
            finally
            {
                lock (syncRoot)
                {
                    // Cleared in finally so early returns and exceptions never block later ticks.
                    isChecking = false;
                }
            }
        }

        public void StartCheckUpdateTimer()
        {
            if (checkUpdateTimer != null)
                StopCheckUpdateTimer();
            // Any existing timer is disposed first. A due time of 0 runs the first check
            // immediately.
            checkUpdateTimer = new Timer(CheckUpdateCallback, null, 0, AppConfig.HalfHourInMilliseconds);
        }

        public void StopCheckUpdateTimer()
        {
            if(checkUpdateTimer == null)
                return;
            // This halts future ticks before disposal; a callback already running still finishes.
            checkUpdateTimer.Change(Timeout.Infinite, 0);
            checkUpdateTimer.Dispose();
            checkUpdateTimer = null;
        }

        public void InstallApplicationUpdate()
        {
            try
            {
                // With UseShellExecute, the runas verb requests elevation. Any start failure, such
                // as declined elevation, is ignored.
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = AppPaths.InstallerExePath,
                        Verb = "runas",
                        Arguments = "/update",
                        UseShellExecute = true
                    }
                };
                process.Start();
            }
            catch
            {
            }
        }
    }
}
