// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): what the
// simulated phone's package manager reads from an APK. An APK is a zip archive holding either a
// plain-text AndroidManifest.xml (package, versionCode, versionName, label, uses-sdk
// minSdkVersion) or a package.txt of "key=value" lines with the same keys (the dummy APKs of
// stubs/Server); lib/<abi>/ folders mark native code for those ABIs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace SharpAdbClient
{
    internal class ApkInfo
    {
        private static readonly string[] ManifestElements = { "manifest", "uses-sdk", "application" };

        public string Package { get; private set; } = string.Empty;
        public string? Label { get; private set; }
        public string? VersionName { get; private set; }
        public long VersionCode { get; private set; }
        public int MinSdk { get; private set; }
        public List<string> Abis { get; private set; } = new();

        /// <summary>The APK's manifest values, or null when the file is no APK.</summary>
        public static ApkInfo? Read(string path)
        {
            try
            {
                using var zip = ZipFile.OpenRead(path);
                var values = new Dictionary<string, string>();
                if (zip.GetEntry("AndroidManifest.xml") is { } manifest)
                {
                    using var reader = new StreamReader(manifest.Open());
                    XElement root = XDocument.Parse(reader.ReadToEnd()).Root!;
                    foreach (XAttribute attribute in new[] { root }.Concat(root.Descendants()).Where(element => ManifestElements.Contains(element.Name.LocalName))
                        .SelectMany(element => element.Attributes()).Where(attribute => !attribute.IsNamespaceDeclaration))
                    {
                        values.TryAdd(attribute.Name.LocalName, attribute.Value);
                    }
                }
                else if (zip.GetEntry("package.txt") is { } packageFile)
                {
                    using var reader = new StreamReader(packageFile.Open());
                    foreach (string line in reader.ReadToEnd().Split('\n').Where(line => line.Contains('=')))
                    {
                        values.TryAdd(line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
                    }
                }

                if (!values.TryGetValue("package", out string? package) || package.Length == 0) return null;
                return new ApkInfo
                {
                    Package = package,
                    Label = values.GetValueOrDefault("label"),
                    VersionName = values.GetValueOrDefault("versionName"),
                    VersionCode = long.TryParse(values.GetValueOrDefault("versionCode"), out long code) ? code : 0,
                    MinSdk = int.TryParse(values.GetValueOrDefault("minSdkVersion"), out int sdk) ? sdk : 1,
                    Abis = LibraryAbis(zip)
                };
            }
            catch (Exception)
            {
                // not a zip, or a manifest that does not parse
                return null;
            }
        }

        /// <summary>The ABIs of an APK's native code (none: it runs on any phone).</summary>
        public static List<string> LibraryAbis(ZipArchive zip) => zip.Entries.Select(entry => entry.FullName.Split('/'))
            .Where(parts => parts.Length > 2 && parts[0] == "lib").Select(parts => parts[1]).Distinct().ToList();
    }
}
