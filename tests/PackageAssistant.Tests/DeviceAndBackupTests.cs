using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App;
using ICSharpCode.SharpZipLib.Zip;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using Xunit;

namespace PackageAssistant.Tests
{
    public class DeviceAndBackupTests
    {
        [Fact]
        public void HelperAppFileListSplitsIntoStoragesAndFolders()
        {
            var files = ParsedDeviceFile.ParseFromJson(
                "[{\"filePath\":\"/storage/emulated/0/DCIM/Camera/a.jpg\",\"fileLength\":2097152}," +
                "{\"filePath\":\"/storage/1A2B-3C4D/Music/b.mp3\",\"fileLength\":10}," +
                "{\"filePath\":\"/data/local/tmp/c\",\"fileLength\":1}]");

            Assert.Equal(2, files.Length);
            Assert.Equal(StorageType.Internal, files[0].StorageType);
            Assert.Equal("DCIM/Camera/", files[0].SubPath);
            Assert.Equal(2, files[0].SizeInMegabytes);
            Assert.Equal(StorageType.External, files[1].StorageType);
        }

        [Fact]
        public void ApkFileNeedsDownloadingWhileMissingOrBroken()
        {
            var apkFile = new ApkFileInfo("1", "6001", "7001", "test_" + Guid.NewGuid().ToString("N") + ".apk", 0, string.Empty, "1.0", 1,
                new[] { "arm64-v8a" }, 21, "com.example.test", "Test", new string[0], ServiceLocator.LocalDriveManager);
            var corruptedChanges = 0;
            apkFile.ApkFileCorruptedChanged += (s, e) => corruptedChanges++;
            Assert.True(apkFile.IsNeedToDownload);

            Directory.CreateDirectory(apkFile.LocalPath);
            using (var zip = new ZipOutputStream(File.Create(apkFile.MyDownloadPath)))
            {
                zip.PutNextEntry(new ZipEntry("AndroidManifest.xml"));
                zip.Write(new byte[] { 1 }, 0, 1);
            }
            apkFile.CheckForCorruption();
            Assert.False(apkFile.IsNeedToDownload);

            apkFile.ServerSize = apkFile.FileSize + 1;
            apkFile.CheckForCorruption();
            Assert.True(apkFile.IsCorrupted);
            Assert.True(apkFile.IsNeedToDownload);
            Assert.Equal(1, corruptedChanges);
        }

        [Fact]
        public void RegistrationCommandEscapesWhatTheUserTyped()
        {
            var data = new AccountRegistrationData("Anna Maria", "O'Neil", "Female", "anna.m", "Secret-123", "+380501234567", "7", 3, "1990");

            var command = data.BuildInstrumentCommand();

            Assert.Contains("-e Name Anna\\ Maria ", command);
            Assert.Contains("-e Surname O\\'Neil ", command);
            Assert.Contains("-e BirthMonth 3 ", command);
            Assert.StartsWith("am instrument", command);
        }

        [Fact]
        public async Task BackupFileIsLockedByItsNameAndScannedByDataType()
        {
            var folder = Path.Combine(TestEnvironment.DataHome, "backups");
            Directory.CreateDirectory(folder);
            var fileName = string.Format(AppConfig.BackupFileNameFormat, "Pixel", "2026-12-18-10-00-00");
            var path = Path.Combine(folder, fileName);
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                zip.Password = CodeGenerator.GenerateCode(fileName, AppConfig.HashLength);
                foreach (var entry in new[] { "Contacts", Path.Combine("Photo", "a.jpg"), Path.Combine("Photo", "b.jpg"), Path.Combine("Applications", "app", "base.apk") })
                {
                    zip.PutNextEntry(new ZipEntry(Base64Helper.EncodeBase64(entry)));
                    zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
            }

            var scan = await new RecoveryManager(null, ServiceLocator.LoggingManager).ScanBackupAsync(path, CancellationToken.None);

            Assert.False(string.IsNullOrEmpty(CodeGenerator.GenerateCode(fileName, AppConfig.HashLength)));
            Assert.True(scan.IsMessageEmpty);
            Assert.Equal(new[] { DeviceDataType.Contacts, DeviceDataType.Photo, DeviceDataType.Applications }, scan.Data.DataTypes.ToArray());
            Assert.Equal(2, scan.Data.MediaFiles[DeviceDataType.Photo].Count);
            Assert.Equal(1, scan.Data.BackupAppsInfo.AppCount);
            using (var zip = new ZipInputStream(File.OpenRead(path)))
            {
                zip.GetNextEntry();
                Assert.Throws<ZipException>(() => zip.ReadByte());
            }
        }
    }
}
