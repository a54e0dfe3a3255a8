// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): the
// phone-side helper app (com.example.as.apkinstallhelper). Once started ("am start -n
// <package>/<activity>") it listens on Port, reached through an adb forward. A connection carries
// one request line {"command","data"}; the app answers with JSON lines {"progress":"done:all"},
// {"notification":text}, then {"result":text} or {"error":text}. Commands: ping, getContacts,
// setContacts, getCallLog, setCallLog, getSms, setSms, getPhotos, getVideos, getAudio, getApps,
// getSimCards; on its first ping it asks for its permissions. Its test package runs the Google
// registration ("am instrument").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SharpAdbClient
{
    internal static class HelperApp
    {
        public const string Package = "com.example.as.apkinstallhelper";
        public const string TestPackage = Package + ".test";
        public const int Port = 38300;

        private static readonly Dictionary<string, string> DataFiles = new() { ["Contacts"] = "contacts.json", ["CallLog"] = "calls.json", ["Sms"] = "sms.json" };

        private static readonly Dictionary<string, string[]> MediaExtensions = new()
        {
            ["Photos"] = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic" },
            ["Videos"] = new[] { ".mp4", ".3gp", ".mkv", ".webm", ".avi", ".mov" },
            ["Audio"] = new[] { ".mp3", ".m4a", ".aac", ".ogg", ".opus", ".wav", ".flac", ".amr" }
        };

        public static async Task ServeAsync(Phone phone, Stream stream)
        {
            using var reader = new StreamReader(stream);
            using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            string? line = await reader.ReadLineAsync();
            if (line == null) return;

            JsonObject answer;
            try
            {
                JsonNode request = JsonNode.Parse(line)!;
                string result = Answer(phone, request["command"]?.ToString() ?? string.Empty, request["data"]?.ToString(), message => writer.WriteLine(message.ToJsonString()));
                answer = new JsonObject { ["result"] = result };
            }
            catch (Exception ex)
            {
                answer = new JsonObject { ["error"] = ex.Message };
            }

            await writer.WriteLineAsync(answer.ToJsonString());
        }

        private static string Answer(Phone phone, string command, string? data, Action<JsonObject> send)
        {
            string subject = command.Length > 3 ? command.Substring(3) : string.Empty;
            if (command == "ping" && phone.Package(Package)?.PermissionsGranted != true)
            {
                // first run: the app asks for its permissions and the stand-in's user allows them
                send(new JsonObject { ["notification"] = "PermissionsRequested" });
                phone.GrantPermissions(Package);
            }
            if (command == "ping") return Package;
            if (command == "getApps") return Apps(phone).ToJsonString(Phone.Json);
            if (command == "getSimCards") return Items(phone, "sim.json").ToJsonString(Phone.Json);
            if (command.StartsWith("set") && DataFiles.TryGetValue(subject, out string? file)) return Merge(phone, file, subject == "Sms", data, send);
            if (command.StartsWith("get") && MediaExtensions.TryGetValue(subject, out string[]? extensions)) return MediaFiles(phone, extensions).ToJsonString(Phone.Json);
            if (!command.StartsWith("get") || !DataFiles.TryGetValue(subject, out file)) throw new InvalidOperationException($"Unknown command '{command}'");

            JsonArray items = Items(phone, file);
            for (int i = 0; i < items.Count; i++) send(new JsonObject { ["progress"] = $"{i + 1}:{items.Count}" });
            return items.ToJsonString(Phone.Json);
        }

        private static JsonArray Items(Phone phone, string file) => phone.ReadNode(file) as JsonArray ?? new JsonArray();

        /// <summary>Adds the records that the phone does not have yet; SMS need the app to be the default SMS app.</summary>
        private static string Merge(Phone phone, string file, bool sms, string? data, Action<JsonObject> send)
        {
            var incoming = (string.IsNullOrWhiteSpace(data) ? null : JsonNode.Parse(data)) as JsonArray
                ?? throw new InvalidDataException("The data is no JSON array");

            if (sms && phone.Setting("secure", "sms_default_application") != Package)
            {
                // the phone asks its user to make the app the default SMS app; the stand-in's user agrees
                send(new JsonObject { ["notification"] = "needSMS" });
                phone.PutSetting("secure", "sms_default_application", Package);
            }

            lock (phone)
            {
                JsonArray items = Items(phone, file);
                int added = 0;
                for (int i = 0; i < incoming.Count; i++)
                {
                    if (!items.Any(item => JsonNode.DeepEquals(item, incoming[i])))
                    {
                        items.Add(incoming[i]?.DeepClone());
                        added++;
                    }
                    send(new JsonObject { ["progress"] = $"{i + 1}:{incoming.Count}" });
                }

                phone.WriteNode(file, items);
                return added.ToString();
            }
        }

        /// <summary>The media files on the phone's storages (app folders under Android/ left out): [{filePath, fileLength}].</summary>
        private static JsonArray MediaFiles(Phone phone, string[] extensions)
        {
            var storages = new[] { ("sdcard", "/storage/emulated/0/") }.Concat(phone.Cards().Select(id => ("sdcard-" + id, $"/storage/{id}/")));
            var files = new JsonArray();
            foreach (var (folderName, storagePath) in storages)
            {
                string folder = Path.Combine(phone.Folder, folderName);
                if (!Directory.Exists(folder)) continue;

                foreach (var file in new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).OrderBy(file => file.FullName, StringComparer.Ordinal))
                {
                    string relative = Path.GetRelativePath(folder, file.FullName).Replace('\\', '/');
                    if (extensions.Contains(file.Extension.ToLowerInvariant()) && !relative.StartsWith("Android/"))
                    {
                        files.Add(new JsonObject { ["filePath"] = storagePath + relative, ["fileLength"] = file.Length });
                    }
                }
            }

            return files;
        }

        /// <summary>The user's apps (not the system's nor the helper's own) with their APK files.</summary>
        private static JsonArray Apps(Phone phone)
        {
            JsonObject FileNode(string path) => new()
            {
                ["filePath"] = path,
                ["fileLength"] = File.Exists(phone.Map(path)) ? new FileInfo(phone.Map(path)).Length : 0
            };

            var apps = new JsonArray();
            foreach (PackageEntry package in phone.Packages().Where(package => !package.System && package.Name != Package && package.Name != TestPackage))
            {
                var app = new JsonObject
                {
                    ["name"] = package.Label ?? package.Name,
                    ["packageName"] = package.Name,
                    ["version"] = package.VersionName,
                    ["mainFile"] = FileNode(package.Path)
                };
                if (package.Splits is { Length: > 0 }) app["splitFiles"] = new JsonArray(package.Splits.Select(split => (JsonNode)FileNode(split)).ToArray());
                apps.Add(app);
            }

            return apps;
        }

        /// <summary>
        /// am instrument of the helper's test package: the Google registration test. It needs an
        /// unlocked screen, a network (Wi-Fi or a SIM), a free login of 6-30 letters, digits or dots,
        /// and a password of 8 or more; it adds the account to accounts.json, or saves a screenshot.
        /// </summary>
        public static string Instrument(Phone phone, List<string> args, CancellationToken cancellationToken)
        {
            var extras = new Dictionary<string, string>();
            for (int i = 0; i + 2 < args.Count; i++)
            {
                if (args[i] != "-e") continue;
                extras[args[i + 1]] = args[i + 2];
                i += 2;
            }

            string component = args.Last();
            if (phone.Package(component.Split('/')[0]) == null || phone.Package(Package) == null)
            {
                return $"INSTRUMENTATION_STATUS: Error=Unable to find instrumentation info for: ComponentInfo{{{component}}}\nINSTRUMENTATION_STATUS_CODE: -1\nandroid.util.AndroidException: INSTRUMENTATION_FAILED: {component}";
            }

            string test = extras.GetValueOrDefault("class") ?? string.Empty;
            if (!test.EndsWith("#googleRegistrationTest")) return "INSTRUMENTATION_RESULT: shortMsg=No tests found\nINSTRUMENTATION_CODE: 0";

            cancellationToken.ThrowIfCancellationRequested();
            string login = (extras.GetValueOrDefault("Login") ?? string.Empty).Replace("@gmail.com", string.Empty).ToLowerInvariant();
            string account = login + "@gmail.com";
            string? failure = phone.Setting("secure", "screen_locked") == "1" ? "the screen is locked"
                : string.IsNullOrEmpty(phone.Setting("global", "wifi_ssid")) && Items(phone, "sim.json").Count == 0 ? "no network"
                : !Regex.IsMatch(login, "^[a-z0-9.]{6,30}$") ? "the login is not allowed"
                : Phone.All().Any(other => Items(other, "accounts.json").Any(item => item?["name"]?.ToString() == account)) ? "the login is taken"
                : (extras.GetValueOrDefault("Password") ?? string.Empty).Length < 8 ? "the password is too short"
                : null;

            var output = new StringBuilder();
            output.Append($"INSTRUMENTATION_STATUS: class={test.Split('#')[0]}\nINSTRUMENTATION_STATUS: test=googleRegistrationTest\nINSTRUMENTATION_STATUS_CODE: 1\n");
            if (failure == null)
            {
                lock (phone)
                {
                    JsonArray accounts = Items(phone, "accounts.json");
                    accounts.Add(new JsonObject { ["name"] = account, ["type"] = "com.google" });
                    phone.WriteNode("accounts.json", accounts);
                }
                output.Append($"Account {account} registered\nSuccessful completion of autotest\nINSTRUMENTATION_STATUS_CODE: 0\n");
            }
            else
            {
                string screenshot = $"/sdcard/Pictures/Screenshots/GoogleRegistration_{DateTime.Now:yyyyMMdd_HHmmss}.png";
                Screen.Write(phone.Map(screenshot));
                output.Append($"Registration failed: {failure}\nScreenshot was saved in {screenshot}\nINSTRUMENTATION_STATUS_CODE: -2\n");
            }

            return output.Append("INSTRUMENTATION_CODE: -1").ToString();
        }
    }
}
