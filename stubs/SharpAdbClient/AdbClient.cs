// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): the host
// program (start), its client (list phones, run shell commands, forward ports) and a monitor that
// polls the phone folders under PA_ADB_DEVICES. A phone answers from its folder (PhoneShell).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SharpAdbClient.Exceptions;

namespace SharpAdbClient
{
    public interface IShellOutputReceiver
    {
        void AddOutput(string line);

        void Flush();
    }

    /// <summary>Collects a command's output lines; ToString gives them joined by new lines.</summary>
    public class ConsoleOutputReceiver : IShellOutputReceiver
    {
        private readonly List<string> _lines = new();

        public void AddOutput(string line) => _lines.Add(line);

        public void Flush() { }

        public override string ToString() => string.Join("\n", _lines);
    }

    public class AdbServer
    {
        public static AdbServer Instance { get; } = new();

        public bool IsRunning { get; private set; }

        /// <summary>The stand-in is the host program itself: it runs once the phones' root folder exists.</summary>
        public StartServerResult StartServer(string adbPath, bool restartServerIfNewer)
        {
            if (IsRunning) return StartServerResult.AlreadyRunning;
            try
            {
                Directory.CreateDirectory(Phone.Root);
            }
            catch (Exception)
            {
                return StartServerResult.FailedToStart;
            }

            IsRunning = true;
            return StartServerResult.Started;
        }

        internal void EnsureRunning()
        {
            if (!IsRunning) throw new SocketException((int)SocketError.ConnectionRefused);
        }
    }

    public class AdbClient
    {
        private readonly Dictionary<int, TcpListener> _forwards = new();

        public static AdbClient Instance { get; } = new();

        public List<DeviceData> GetDevices()
        {
            AdbServer.Instance.EnsureRunning();
            return Phone.All().Select(phone => new DeviceData { Serial = phone.Serial, State = phone.State }).ToList();
        }

        public Task ExecuteRemoteCommandAsync(string command, DeviceData device, IShellOutputReceiver receiver, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                string output = PhoneShell.Run(Phone.Get(device), command, cancellationToken);
                foreach (string line in output.Split('\n')) receiver.AddOutput(line.TrimEnd('\r'));
                receiver.Flush();
            }, cancellationToken);
        }

        /// <summary>
        /// Forwards a local TCP port (0 picks a free one) to a port on the phone, as "adb forward
        /// tcp:local tcp:remote" does; returns the local port. A connection is closed at once when
        /// nothing listens on the phone's port.
        /// </summary>
        public int CreateForward(DeviceData device, int localPort, int remotePort)
        {
            Phone.Get(device);
            var listener = new TcpListener(IPAddress.Loopback, localPort);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            lock (_forwards) _forwards[port] = listener;
            string serial = device.Serial;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    _ = Task.Run(async () =>
                    {
                        using (client)
                        {
                            var service = Phone.Find(serial)?.GetService(remotePort);
                            if (service != null) await service(client.GetStream());
                        }
                    });
                }
            });

            return port;
        }

        public void RemoveForward(DeviceData device, int localPort)
        {
            lock (_forwards)
            {
                if (_forwards.Remove(localPort, out TcpListener? listener)) listener.Stop();
            }
        }
    }

    /// <summary>Polls the host's phone list and reports phones that come, go or change state.</summary>
    public class DeviceMonitor : IDisposable
    {
        private const int PollMilliseconds = 500;

        private readonly Dictionary<string, DeviceData> _devices = new();
        private readonly Dictionary<string, DeviceState> _states = new();
        private readonly object _pollLock = new();
        private Timer? _timer;

        public event EventHandler<DeviceDataEventArgs>? DeviceConnected;
        public event EventHandler<DeviceDataEventArgs>? DeviceDisconnected;
        public event EventHandler<DeviceDataEventArgs>? DeviceChanged;

        public void Start()
        {
            AdbServer.Instance.EnsureRunning();
            Poll();
            _timer = new Timer(_ => Poll(), null, PollMilliseconds, PollMilliseconds);
        }

        private void Poll()
        {
            if (!Monitor.TryEnter(_pollLock)) return;
            try
            {
                var current = AdbClient.Instance.GetDevices().ToDictionary(device => device.Serial);

                foreach (string serial in _devices.Keys.Where(serial => !current.ContainsKey(serial)).ToList())
                {
                    DeviceData gone = _devices[serial];
                    _devices.Remove(serial);
                    _states.Remove(serial);
                    DeviceDisconnected?.Invoke(this, new DeviceDataEventArgs(gone));
                }

                foreach (DeviceData device in current.Values)
                {
                    if (!_devices.ContainsKey(device.Serial))
                    {
                        _devices[device.Serial] = device;
                        _states[device.Serial] = device.State;
                        DeviceConnected?.Invoke(this, new DeviceDataEventArgs(device));
                    }
                    else if (_states[device.Serial] != device.State)
                    {
                        _states[device.Serial] = device.State;
                        DeviceChanged?.Invoke(this, new DeviceDataEventArgs(device));
                    }
                }
            }
            catch (Exception)
            {
                // the folder may be changing under us; the next poll sees it settled
            }
            finally
            {
                Monitor.Exit(_pollLock);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
