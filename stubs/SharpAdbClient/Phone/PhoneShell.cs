// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): the phone's
// shell. It answers, from the phone's folder, the commands the program sends: getprop, settings
// get/put, pm list packages/path/install/uninstall, am start/force-stop/broadcast/instrument,
// monkey, df, ls, rm, screencap, reboot, dumpsys wifi/window, content query (siminfo),
// cmd wifi set-wifi-enabled/connect-network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace SharpAdbClient
{
    internal static class PhoneShell
    {
        private static readonly string[] Namespaces = { "global", "secure", "system" };

        public static string Run(Phone phone, string command, CancellationToken cancellationToken)
        {
            List<string> args = Split(command);
            if (args.Count == 0) return string.Empty;
            var operands = args.Skip(1).Where(arg => !arg.StartsWith("-")).ToList();
            string options = string.Concat(args.Skip(1).Where(arg => arg.StartsWith("-")));
            switch (args[0])
            {
                case "getprop":
                    return operands.Count > 0 ? phone.Prop(operands[0]) : string.Join("\n", phone.Props().OrderBy(prop => prop.Key).Select(prop => $"[{prop.Key}]: [{prop.Value}]"));
                case "settings":
                    return Settings(phone, args);
                case "pm":
                    return PackageManager(phone, args);
                case "am":
                    return ActivityManager(phone, args, cancellationToken);
                case "monkey":
                    if (phone.Package(Option(args, "-p")) == null) return "** No activities found to run, monkey aborted.";
                    phone.Start(Option(args, "-p"));
                    return "Events injected: 1";
                case "df":
                    var (total, free, mount) = phone.Space(operands.DefaultIfEmpty("/data").First());
                    return "Filesystem      1K-blocks     Used Available Use% Mounted on\n"
                        + $"{(mount == "/data" ? "/dev/block/dm-0" : "/dev/fuse")} {total / 1024} {(total - free) / 1024} {free / 1024} {(total == 0 ? 0 : (total - free) * 100 / total)}% {mount}";
                case "ls":
                    return Ls(phone, operands.DefaultIfEmpty("/").First(), options.Contains('d'));
                case "rm":
                    return string.Join("\n", operands.Select(path => Rm(phone, path, options.Contains('r'), options.Contains('f'))).Where(line => line.Length > 0));
                case "screencap" when operands.Count > 0:
                    Screen.Write(phone.Map(operands.Last()));
                    return string.Empty;
                case "reboot":
                    phone.Reboot();
                    return string.Empty;
                case "dumpsys":
                    return Dumpsys(phone, operands.FirstOrDefault() ?? string.Empty);
                case "content":
                    return Content(phone, args);
                case "cmd" when operands.Count == 3 && operands[0] == "wifi" && operands[1] == "set-wifi-enabled":
                    phone.PutSetting("global", "wifi_on", operands[2] == "enabled" ? "1" : "0");
                    if (operands[2] != "enabled") phone.PutSetting("global", "wifi_ssid", null);
                    return string.Empty;
                case "cmd" when operands.Count >= 4 && operands[0] == "wifi" && operands[1] == "connect-network":
                    string passphrase = operands.ElementAtOrDefault(4) ?? string.Empty;
                    if (phone.Setting("global", "wifi_on") != "1") return "Wi-Fi is disabled";
                    if (operands[3] != "open" && passphrase.Length < (operands[3] == "wep" ? 5 : 8)) return $"Invalid argument: bad passphrase for {operands[3]} network";
                    phone.PutSetting("global", "wifi_ssid", operands[2]);
                    return $"Connection initiated to {operands[2]}";
                default:
                    return $"/system/bin/sh: {args[0]}: inaccessible or not found";
            }
        }

        /// <summary>Splits a command line as the phone's shell does: quotes and backslash escapes.</summary>
        public static List<string> Split(string command)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool inArg = false;
            char quote = '\0';
            for (int i = 0; i < command.Length; i++)
            {
                char c = command[i];
                if (quote != '\0' && c == quote) quote = '\0';
                else if (quote == '\'' || quote == '"' && c != '\\') current.Append(c);
                else if (c == '\\' && i + 1 < command.Length) current.Append(command[++i]);
                else if (c == '\'' || c == '"') quote = c;
                else if (!char.IsWhiteSpace(c)) current.Append(c);
                else if (inArg)
                {
                    args.Add(current.ToString());
                    current.Clear();
                }
                inArg = current.Length > 0 || quote != '\0' || (inArg && !char.IsWhiteSpace(c));
            }
            if (inArg) args.Add(current.ToString());
            return args;
        }

        public static string Option(List<string> args, string name)
        {
            int index = args.IndexOf(name);
            return index >= 0 && index + 1 < args.Count ? args[index + 1] : string.Empty;
        }

        private static string Settings(Phone phone, List<string> args)
        {
            if (args.Count < 4 || !Namespaces.Contains(args[2])) return "usage:  settings get namespace key\n        settings put namespace key value";
            if (args[1] == "get") return phone.Setting(args[2], args[3]) ?? "null";
            if (args[1] != "put" || args.Count < 5) return $"Invalid command: {args[1]}";
            // MIUI lets adb write global and secure settings only with "USB debugging (Security settings)" on
            if (phone.IsMiui && args[2] != "system" && phone.Prop("persist.security.adbinput") != "1")
            {
                return "java.lang.SecurityException: Permission denial: writing to settings requires:android.permission.WRITE_SECURE_SETTINGS";
            }
            phone.PutSetting(args[2], args[3], args[4]);
            return string.Empty;
        }

        private static string PackageManager(Phone phone, List<string> args)
        {
            var operands = args.Skip(2).Where(arg => !arg.StartsWith("-")).ToList();
            var options = args.Skip(2).Where(arg => arg.StartsWith("-")).ToList();
            switch (args.ElementAtOrDefault(1))
            {
                case "list" when operands.FirstOrDefault() == "packages":
                    return string.Join("\n", phone.Packages()
                        .Where(package => !(options.Contains("-3") && package.System) && !(options.Contains("-s") && !package.System) && package.Name.Contains(operands.ElementAtOrDefault(1) ?? string.Empty))
                        .Select(package => options.Contains("-f") ? $"package:{package.Path}={package.Name}" : $"package:{package.Name}"));
                case "path":
                    PackageEntry? installed = phone.Package(operands.FirstOrDefault() ?? string.Empty);
                    return installed == null ? string.Empty : string.Join("\n", new[] { installed.Path }.Concat(installed.Splits ?? Array.Empty<string>()).Select(path => "package:" + path));
                case "install":
                    return operands.Count == 0 ? "Error: no package specified" : phone.Install(operands, options.Contains("-r"), options.Contains("-d"));
                case "uninstall":
                    return phone.Uninstall(operands.FirstOrDefault() ?? string.Empty);
                default:
                    return $"Unknown command: {args.ElementAtOrDefault(1)}";
            }
        }

        private static string ActivityManager(Phone phone, List<string> args, CancellationToken cancellationToken)
        {
            string component = Option(args, "-n");
            switch (args.ElementAtOrDefault(1))
            {
                case "start":
                    if (phone.Package(component.Split('/')[0]) == null) return $"Starting: Intent {{ cmp={component} }}\nError type 3\nError: Activity class {{{component}}} does not exist.";
                    phone.Start(component.Split('/')[0]);
                    return $"Starting: Intent {{ cmp={component} }}";
                case "force-stop":
                    phone.Stop(args.Last());
                    return string.Empty;
                case "broadcast":
                    string data = Option(args, "-d");
                    return $"Broadcasting: Intent {{ act={Option(args, "-a")}{(data.Length > 0 ? " dat=" + data : string.Empty)} }}\nBroadcast completed: result=0";
                case "instrument":
                    return HelperApp.Instrument(phone, args, cancellationToken);
                default:
                    return $"Error: Unknown command: {args.ElementAtOrDefault(1)}";
            }
        }

        private static string Ls(Phone phone, string path, bool directoryItself)
        {
            string normalized = "/" + string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries));
            bool hasInternal = Directory.Exists(Path.Combine(phone.Folder, "sdcard"));
            if (normalized == "/storage") return string.Join("\n", phone.Cards().Concat(hasInternal ? new[] { "emulated", "self" } : Array.Empty<string>()).OrderBy(name => name, StringComparer.Ordinal));
            if (normalized == "/storage/emulated" && hasInternal) return "0";
            string local = phone.Map(path);
            if (File.Exists(local) || directoryItself && Directory.Exists(local)) return path;
            if (Directory.Exists(local)) return string.Join("\n", Directory.EnumerateFileSystemEntries(local).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            return $"ls: {path}: No such file or directory";
        }

        private static string Rm(Phone phone, string path, bool recursive, bool force)
        {
            string local = phone.Map(path);
            if (Directory.Exists(local) && !recursive) return $"rm: {path}: Is a directory";
            if (!Directory.Exists(local) && !File.Exists(local)) return force ? string.Empty : $"rm: {path}: No such file or directory";
            phone.Delete(path);
            return string.Empty;
        }

        private static string Dumpsys(Phone phone, string service)
        {
            if (service == "window")
            {
                string locked = (phone.Setting("secure", "screen_locked") == "1").ToString().ToLowerInvariant();
                return $"    mShowingLockscreen={locked} mShowingDream=false mDreamingLockscreen={locked}";
            }
            if (service != "wifi") return $"Can't find service: {service}";
            bool enabled = phone.Setting("global", "wifi_on") == "1";
            string ssid = enabled ? phone.Setting("global", "wifi_ssid") ?? string.Empty : string.Empty;
            return $"Wi-Fi is {(enabled ? "enabled" : "disabled")}\n"
                + $"mWifiInfo SSID: {(ssid.Length > 0 ? $"\"{ssid}\"" : "<unknown ssid>")}, Supplicant state: {(ssid.Length > 0 ? "COMPLETED" : "DISCONNECTED")}";
        }

        /// <summary>content query --uri content://telephony/siminfo: a row per SIM card of sim.json.</summary>
        private static string Content(Phone phone, List<string> args)
        {
            string uri = Option(args, "--uri");
            if (args.ElementAtOrDefault(1) != "query" || uri != "content://telephony/siminfo") return $"Error while accessing provider:{uri}";
            var rows = (phone.ReadNode("sim.json") as JsonArray ?? new JsonArray()).Select((sim, i) =>
                $"Row: {i} _id={i + 1}, sim_id={sim?["slot"]}, display_name={sim?["operatorName"]}, carrier_name={sim?["operatorName"]}, number={sim?["number"]?.ToString() ?? "NULL"}").ToList();
            return rows.Count > 0 ? string.Join("\n", rows) : "No result found.";
        }
    }

    /// <summary>The phone's screen as screencap and the registration test save it: a blank 108x240 PNG.</summary>
    internal static class Screen
    {
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAGwAAADwCAIAAABqoBaiAAAAYklEQVR42u3BMQEAAADCoPVPbQlPoAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAOBvML8AAQMx+5cAAAAASUVORK5CYII=";

        public static void Write(string localPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
            File.WriteAllBytes(localPath, Convert.FromBase64String(BlankPng));
        }
    }
}
