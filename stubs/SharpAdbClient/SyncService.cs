// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): the file
// sync service; pushes and pulls copy files into and out of the phone's folder.
using System;
using System.IO;
using System.Threading;
using SharpAdbClient.Exceptions;

namespace SharpAdbClient
{
    public interface ISyncService : IDisposable
    {
        void Push(Stream stream, string remotePath, int permissions, DateTime timestamp, IProgress<int>? progress, CancellationToken cancellationToken);

        void Pull(string remotePath, Stream stream, IProgress<int>? progress, CancellationToken cancellationToken);
    }

    public static class SyncGetter
    {
        public static ISyncService GetSyncService(DeviceData device) => new SyncService(device);
    }

    /// <summary>The phone stopped answering in the middle of a transfer.</summary>
    public class NoDataException : Exception
    {
        public NoDataException(string serial)
            : base($"No data received from '{serial}'.")
        {
        }
    }

    internal class SyncService : ISyncService
    {
        private const int BufferSize = 64 * 1024;

        private readonly DeviceData _device;

        public SyncService(DeviceData device)
        {
            _device = device;
            Phone.Get(device);
        }

        public void Push(Stream stream, string remotePath, int permissions, DateTime timestamp, IProgress<int>? progress, CancellationToken cancellationToken)
        {
            Phone phone = Phone.Get(_device);
            string localPath = phone.Map(remotePath);
            long free = phone.Space(remotePath).Free;
            long length = stream.CanSeek ? stream.Length - stream.Position : -1;

            Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
            try
            {
                using (var file = File.Create(localPath))
                {
                    Copy(stream, file, length, progress, cancellationToken, () =>
                    {
                        if (file.Length > free) throw new IOException($"{remotePath}: No space left on device");
                    });
                }
            }
            catch (Exception)
            {
                File.Delete(localPath);
                throw;
            }
            File.SetLastWriteTime(localPath, timestamp);
        }

        public void Pull(string remotePath, Stream stream, IProgress<int>? progress, CancellationToken cancellationToken)
        {
            string localPath = Phone.Get(_device).Map(remotePath);
            if (!File.Exists(localPath)) throw new AdbException($"The remote object '{remotePath}' does not exist.");
            using var file = File.OpenRead(localPath);
            Copy(file, stream, file.Length, progress, cancellationToken, () => { });
        }

        private void Copy(Stream from, Stream to, long length, IProgress<int>? progress, CancellationToken cancellationToken, Action check)
        {
            var buffer = new byte[BufferSize];
            long done = 0;
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (Phone.Find(_device.Serial) == null) throw new NoDataException(_device.Serial);
                to.Write(buffer, 0, read);
                done += read;
                check();
                if (length > 0) progress?.Report((int)(done * 100 / length));
            }
        }

        public void Dispose() { }
    }
}
