// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): a phone as
// the host lists it, with the events the backup route raises while the phone asks its user to
// confirm, and the results of starting the host.
using System;

namespace SharpAdbClient
{
    public enum DeviceState
    {
        Online,
        Offline,
        Unauthorized
    }

    public enum StartServerResult
    {
        Started,
        AlreadyRunning,
        RestartedOutdatedDaemon,
        FailedToStart
    }

    public class DeviceData
    {
        public string Serial { get; set; } = string.Empty;
        public DeviceState State { get; set; }

        public event EventHandler? IsNeedToConfirmBackupEvent;
        public event EventHandler? BackupConfirmedEvent;
        public event EventHandler<CompleateBackupEventArgs>? CompleatBackupEvent;

        internal void RaiseIsNeedToConfirmBackup() => IsNeedToConfirmBackupEvent?.Invoke(this, EventArgs.Empty);
        internal void RaiseBackupConfirmed() => BackupConfirmedEvent?.Invoke(this, EventArgs.Empty);
        internal void RaiseCompleatBackup(string logs) => CompleatBackupEvent?.Invoke(this, new CompleateBackupEventArgs(logs));

        public override string ToString() => $"{Serial}\t{State}";
    }

    public class DeviceDataEventArgs : EventArgs
    {
        public DeviceData Device { get; }

        public DeviceDataEventArgs(DeviceData device)
        {
            Device = device;
        }
    }

    public class CompleateBackupEventArgs : EventArgs
    {
        public string Logs { get; }

        public CompleateBackupEventArgs(string logs)
        {
            Logs = logs;
        }
    }
}
