/*
 * Checks for client updates on a timer and raises ClientUpdateAvailable, so subscribe before
 * starting the timer.
 */
using App;
using System;

namespace PackageAssistant.DI.Interfaces
{
    public interface IUpdateManager
    {
        event EventHandler<ClientUpdateEventArgs> ClientUpdateAvailable;

        void StartCheckUpdateTimer();
        void StopCheckUpdateTimer();
        void InstallApplicationUpdate();
    }
}
