// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): one
// simulated phone, kept in a folder named by its serial under PA_ADB_DEVICES (default
// "adb-devices" under the local application data). The folder holds:
//   build.prop        getprop "key=value" lines (ro.product.model, ro.product.manufacturer,
//                     ro.build.version.release, ro.build.version.sdk, ro.product.cpu.abi(list),
//                     ro.ril.oem.imei1/2, stub.storage.total / stub.external.total in bytes...)
//   settings.json     {"global":{..},"secure":{"android_id":..},"system":{..}}
//   packages.json     [{"name","path","splits","label","versionName","versionCode","system",
//                     "permissionsGranted"}]
//   sim.json, contacts.json, sms.json, calls.json, accounts.json
//   state             optional: "unauthorized" or "offline"
//   sdcard/           internal storage (/sdcard, /storage/emulated/0)
//   sdcard-XXXX-XXXX/ optional memory card (/storage/XXXX-XXXX)
//   root/             every other path (/data/local/tmp, /data/app...)
// Adding a folder plugs a phone in, removing it unplugs it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SharpAdbClient.Exceptions;

namespace SharpAdbClient
{
    internal class PackageEntry
    {
        public string Name { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
        public string[]? Splits { get; set; }
        public string? Label { get; set; }
        public string? VersionName { get; set; }
        public long VersionCode { get; set; }
        public bool System { get; set; }
        public bool PermissionsGranted { get; set; }
    }

    internal class Phone
    {
        private const long DefaultStorageBytes = 32L << 30;
        private const long DefaultCardBytes = 16L << 30;
        private static readonly Regex CardId = new("^[0-9A-F]{4}-[0-9A-F]{4}$");
        private static readonly ConcurrentDictionary<string, Phone> Phones = new();

        internal static readonly JsonSerializerOptions Json = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly ConcurrentDictionary<string, bool> _running = new();
        private DateTime _rebootUntil = DateTime.MinValue;

        private Phone(string serial) => Serial = serial;

        public static string Root => Environment.GetEnvironmentVariable("PA_ADB_DEVICES") is { Length: > 0 } root
            ? root
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "adb-devices");

        public string Serial { get; }

        public string Folder => Path.Combine(Root, Serial);

        public DeviceState State
        {
            get
            {
                string file = Path.Combine(Folder, "state");
                string state = File.Exists(file) ? File.ReadAllText(file).Trim().ToLowerInvariant() : string.Empty;
                return state == "unauthorized" ? DeviceState.Unauthorized : state == "offline" ? DeviceState.Offline : DeviceState.Online;
            }
        }

        public static List<Phone> All() => !Directory.Exists(Root) ? new List<Phone>() : Directory.GetDirectories(Root)
            .Select(folder => Find(Path.GetFileName(folder))).OfType<Phone>().OrderBy(phone => phone.Serial).ToList();

        /// <summary>The phone plugged in under that serial, or null (also while it reboots).</summary>
        public static Phone? Find(string serial)
        {
            if (string.IsNullOrEmpty(serial) || !Directory.Exists(Path.Combine(Root, serial))) return null;
            Phone phone = Phones.GetOrAdd(serial, key => new Phone(key));
            return phone._rebootUntil > DateTime.Now ? null : phone;
        }

        /// <summary>The phone to run a command on; fails as the host does for a phone it cannot use.</summary>
        public static Phone Get(DeviceData device)
        {
            AdbServer.Instance.EnsureRunning();
            Phone phone = Find(device.Serial) ?? throw new AdbException($"device '{device.Serial}' not found");
            if (phone.State == DeviceState.Unauthorized) throw new AdbException("device unauthorized. This adb server's key is not confirmed on the phone.");
            if (phone.State == DeviceState.Offline) throw new AdbException("device offline");
            return phone;
        }

        public Dictionary<string, string> Props()
        {
            var props = new Dictionary<string, string> { ["ro.serialno"] = Serial };
            string file = Path.Combine(Folder, "build.prop");
            if (!File.Exists(file)) return props;
            foreach (string line in File.ReadAllLines(file).Select(line => line.Trim()).Where(line => line.Contains('=') && !line.StartsWith("#")))
            {
                props[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return props;
        }

        public string Prop(string key) => Props().GetValueOrDefault(key) ?? string.Empty;

        public int Sdk => int.TryParse(Prop("ro.build.version.sdk"), out int sdk) ? sdk : 0;

        public string[] Abis => (Prop("ro.product.cpu.abilist") is { Length: > 0 } list ? list : Prop("ro.product.cpu.abi"))
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        public bool IsMiui => Prop("ro.miui.ui.version.name").Length > 0;

        public string? Setting(string space, string key)
        {
            lock (this) return ReadNode("settings.json")?[space]?[key]?.ToString();
        }

        public void PutSetting(string space, string key, string? value)
        {
            lock (this)
            {
                var settings = ReadNode("settings.json") as JsonObject ?? new JsonObject();
                if (settings[space] is not JsonObject values) settings[space] = values = new JsonObject();
                values[key] = value;
                WriteNode("settings.json", settings);
            }
        }

        public JsonNode? ReadNode(string fileName)
        {
            string file = Path.Combine(Folder, fileName);
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
        }

        public void WriteNode(string fileName, JsonNode node) => File.WriteAllText(Path.Combine(Folder, fileName), node.ToJsonString(Json));

        /// <summary>The file in the phone's folder that a path on the phone stands for.</summary>
        public string Map(string remotePath)
        {
            var segments = new List<string>();
            foreach (string segment in remotePath.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries).Where(segment => segment != "."))
            {
                if (segment != "..") segments.Add(segment);
                else if (segments.Count > 0) segments.RemoveAt(segments.Count - 1);
            }

            string at(int i) => i < segments.Count ? segments[i] : string.Empty;
            var (folder, skip) = at(0) == "sdcard" ? ("sdcard", 1)
                : at(0) == "storage" && (at(1) == "emulated" && at(2) == "0" || at(1) == "self" && at(2) == "primary") ? ("sdcard", 3)
                : at(0) == "storage" && CardId.IsMatch(at(1)) ? ("sdcard-" + at(1), 2)
                : ("root", 0);
            return Path.Combine(new[] { Folder, folder }.Concat(segments.Skip(skip)).ToArray());
        }

        /// <summary>The ids of the memory cards in the phone ("1A2B-3C4D").</summary>
        public IEnumerable<string> Cards() => Directory.GetDirectories(Folder, "sdcard-*")
            .Select(folder => Path.GetFileName(folder).Substring("sdcard-".Length)).Where(id => CardId.IsMatch(id));

        /// <summary>Size and free bytes of the storage a path lies on: a memory card, or the internal one (/data and /sdcard).</summary>
        public (long Total, long Free, string Mount) Space(string remotePath)
        {
            string local = Map(remotePath);
            string? card = Cards().FirstOrDefault(id => local.StartsWith(Path.Combine(Folder, "sdcard-" + id)));
            if (card != null)
            {
                long cardTotal = long.TryParse(Prop("stub.external.total"), out long bytes) ? bytes : DefaultCardBytes;
                return (cardTotal, Math.Max(0, cardTotal - FolderSize("sdcard-" + card)), "/storage/" + card);
            }

            long total = long.TryParse(Prop("stub.storage.total"), out long size) ? size : DefaultStorageBytes;
            return (total, Math.Max(0, total - FolderSize("sdcard") - FolderSize("root")), "/data");
        }

        public void Delete(string remotePath)
        {
            string local = Map(remotePath);
            if (Directory.Exists(local)) Directory.Delete(local, true);
            else File.Delete(local);
        }

        private long FolderSize(string name)
        {
            string folder = Path.Combine(Folder, name);
            return Directory.Exists(folder) ? new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length) : 0;
        }

        public List<PackageEntry> Packages()
        {
            string file = Path.Combine(Folder, "packages.json");
            lock (this) return File.Exists(file) ? JsonSerializer.Deserialize<List<PackageEntry>>(File.ReadAllText(file), Json) ?? new() : new();
        }

        public PackageEntry? Package(string name) => Packages().FirstOrDefault(package => package.Name == name);

        /// <summary>pm install: the first file is the base APK, the rest are its splits. Answers as pm does.</summary>
        public string Install(IReadOnlyList<string> remoteFiles, bool reinstall, bool allowDowngrade)
        {
            string? missing = remoteFiles.FirstOrDefault(remote => !File.Exists(Map(remote)));
            if (missing != null) return $"Failure [INSTALL_FAILED_INVALID_URI: {missing} does not exist]";
            var apks = remoteFiles.Select(remote => ApkInfo.Read(Map(remote))).ToList();
            ApkInfo? apk = apks[0];
            if (apk == null || apks.Contains(null)) return $"Failure [INSTALL_PARSE_FAILED_UNEXPECTED_EXCEPTION: Failed to parse {remoteFiles[apks.IndexOf(null)]}]";
            // MIUI installs over adb only with "Install via USB" on
            if (IsMiui && Prop("persist.security.adbinstall") != "1") return "Failure [INSTALL_FAILED_USER_RESTRICTED: Install canceled by user]";
            if (apk.MinSdk > Sdk) return $"Failure [INSTALL_FAILED_OLDER_SDK: Requires newer sdk version #{apk.MinSdk} (current version is #{Sdk})]";
            var libraryAbis = apks.SelectMany(split => split!.Abis).Distinct().ToList();
            if (libraryAbis.Count > 0 && !libraryAbis.Intersect(Abis).Any()) return "Failure [INSTALL_FAILED_NO_MATCHING_ABIS: Failed to extract native libraries, res=-113]";

            lock (this)
            {
                List<PackageEntry> packages = Packages();
                PackageEntry? installed = packages.FirstOrDefault(package => package.Name == apk.Package);
                if (installed != null && !reinstall) return $"Failure [INSTALL_FAILED_ALREADY_EXISTS: Attempt to re-install {apk.Package} without first uninstalling.]";
                if (installed != null && apk.VersionCode < installed.VersionCode && !allowDowngrade) return $"Failure [INSTALL_FAILED_VERSION_DOWNGRADE: Downgrade detected: Update version code {apk.VersionCode} is older than current {installed.VersionCode}]";
                if (remoteFiles.Sum(remote => new FileInfo(Map(remote)).Length) > Space("/data").Free) return "Failure [INSTALL_FAILED_INSUFFICIENT_STORAGE]";

                string folder = $"/data/app/{apk.Package}-{Guid.NewGuid():N}/";
                var paths = remoteFiles.Select((remote, i) => folder + (i == 0 ? "base.apk" : Path.GetFileName(remote))).ToList();
                Directory.CreateDirectory(Map(folder));
                for (int i = 0; i < remoteFiles.Count; i++) File.Copy(Map(remoteFiles[i]), Map(paths[i]), true);
                if (installed != null)
                {
                    RemoveFiles(installed);
                    packages.Remove(installed);
                }
                packages.Add(new PackageEntry
                {
                    Name = apk.Package,
                    Path = paths[0],
                    Splits = paths.Count > 1 ? paths.Skip(1).ToArray() : null,
                    Label = apk.Label,
                    VersionName = apk.VersionName,
                    VersionCode = apk.VersionCode,
                    System = installed?.System ?? false
                });
                SavePackages(packages);
                return "Success";
            }
        }

        /// <summary>pm uninstall: system packages stay.</summary>
        public string Uninstall(string name)
        {
            lock (this)
            {
                List<PackageEntry> packages = Packages();
                PackageEntry? installed = packages.FirstOrDefault(package => package.Name == name);
                if (installed == null || installed.System) return "Failure [DELETE_FAILED_INTERNAL_ERROR]";
                RemoveFiles(installed);
                packages.Remove(installed);
                SavePackages(packages);
                Stop(name);
                return "Success";
            }
        }

        /// <summary>The user allows the app its runtime permissions.</summary>
        public void GrantPermissions(string name)
        {
            lock (this)
            {
                List<PackageEntry> packages = Packages();
                packages.Where(package => package.Name == name).ToList().ForEach(package => package.PermissionsGranted = true);
                SavePackages(packages);
            }
        }

        private void RemoveFiles(PackageEntry package)
        {
            string folder = Path.GetDirectoryName(Map(package.Path))!;
            if (package.Path.StartsWith("/data/app/") && Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private void SavePackages(List<PackageEntry> packages) => File.WriteAllText(Path.Combine(Folder, "packages.json"), JsonSerializer.Serialize(packages, Json));

        public bool IsRunning(string package) => _running.ContainsKey(package);

        public void Start(string package) => _running[package] = true;

        public void Stop(string package) => _running.TryRemove(package, out _);

        /// <summary>The phone goes away for a few seconds and comes back with nothing running.</summary>
        public void Reboot()
        {
            _running.Clear();
            _rebootUntil = DateTime.Now.AddSeconds(5);
        }

        /// <summary>What listens on a TCP port of the phone: the helper app while it runs.</summary>
        public Func<Stream, Task>? GetService(int port) => port == HelperApp.Port && IsRunning(HelperApp.Package) && Package(HelperApp.Package) != null
            ? stream => HelperApp.ServeAsync(this, stream)
            : null;
    }
}
