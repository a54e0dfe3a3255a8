/*
 * Describes an app already installed on a device, with a main file and optional split files,
 * loaded from JSON and shown as a checkable item. ClickCommand flips IsChecked, and each real
 * change raises IsCheckedWasChanged followed by PropertyChanged. Size, file name and remote path
 * are computed from MainFile and SplitFiles on every read, so MainFile must be set before they are
 * used. GetRemotesPackagesInfo turns the files into transfer entries, with the main file flagged
 * true.
 */
using App;
using MVVMBase.Commands;
using Newtonsoft.Json;
using PackageAssistant.DI;
using SharpAdbClient.DeviceCommands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Controls
{
    public class InstalledApkPAHelperModel : INotifyPropertyChanged
    {
        private bool _isChecked;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ClickHendler(object param)
        {
            IsChecked = !IsChecked;
        }

        public InstalledApkPAHelperModel()
        {
            // Starts with the default icon until ConfigureBy supplies one.
            IconPath = AppConfig.DefaultApkIconPath;
            ClickCommand = new MvvmCommand(ClickHendler);
        }

        public ICommand ClickCommand { get; }

        public event EventHandler IsCheckedWasChanged;

        public string Name { get; set; }

        public string PackageName { get; set; }

        public string Version { get; set; }

        public string IconPath { get; set; }

        public DeviceFileInfo MainFile { get; set; }

        public DeviceFileInfo[] SplitFiles { get; set; }

        /// <summary>
        /// Length of the main file plus the lengths of all split files; the splits are counted only
        /// when the array is non-null.
        /// </summary>
        public long FullSize => MainFile.fileLength + (IsSplitApk ? SplitFiles.Sum( x => x.fileLength) : 0);

        public bool IsSplitApk => SplitFiles != null;

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    // The custom event fires only on an actual change, before the binding
                    // notification.
                    IsCheckedWasChanged?.Invoke(this, EventArgs.Empty);
                    OnPropertyChanged();
                }
            }
        }

        public bool IsNeedToTransferData { get; set; }

        public string FileName => Path.GetFileName(MainFile.filePath);

        public string Label => Name;

        public bool SizeIsVisible => true;

        public string FileSizeString => $"{SizeInMb} Mb";

        /// <summary>
        /// Rounds up to whole megabytes: 1,572,864 bytes is 1.5 MB and is shown as 2.
        /// </summary>
        public int SizeInMb => Convert.ToInt32(Math.Ceiling(FullSize / 1024d / 1024d));

        /// <summary>
        /// Plain string concatenation: no separator is added between the device temp directory and
        /// the file name.
        /// </summary>
        public string RemoteFullFilePath => AppConfig.DeviceTempDirectory + FileName;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Deserializes a JSON array into a list of models; Json.NET runs the parameterless
        /// constructor, so each item gets its command and default icon.
        /// </summary>
        public static List<InstalledApkPAHelperModel> GetFromJson(string param)
        {
            return JsonConvert.DeserializeObject<List<InstalledApkPAHelperModel>>(param);
        }

        /// <summary>
        /// Returns false and leaves the icon unchanged when no package is given; otherwise it
        /// copies only the icon path.
        /// </summary>
        public bool ConfigureBy(InstalledPackage installedPackage)
        {
            if (installedPackage is null) return false;

            this.IconPath = installedPackage.IconPath;

            return true;
        }

        public List<RemotePackageInfo> GetRemotesPackagesInfo()
        {
            // The main file comes first and is flagged true; any split files follow and are
            // flagged false.
            var packageInfos = new List<RemotePackageInfo>()
            {
                new RemotePackageInfo(MainFile.DestinationPath, MainFile.fileLength, true)
            };
            if (IsSplitApk)
            {
                packageInfos.AddRange(SplitFiles.Select(splitFile => new RemotePackageInfo(splitFile.DestinationPath, splitFile.fileLength, false)));
            }
            return packageInfos;
        }
    }
}
