/*
 * Represents one installed package for data binding: its name, path, display label and icon.
 * Change notifications are raised only for the icon and the check state. Instances start with the
 * default icon and a label equal to the package name, and GetInfoFrom later swaps in the parsed
 * Apk's name and icon.
 */
using System.ComponentModel;

namespace PackageAssistant.ViewModels.Controls
{
	public class InstalledPackage : INotifyPropertyChanged
	{
		private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this,
			new PropertyChangedEventArgs(propertyName));
		}

		private string _iconPath;
		private bool _isChecked;

		public string PackagePath { get; private set; }
		public string PackageName { get; private set; }
		public string IconPath
		{
			get { return _iconPath; }
			set
			{
				_iconPath = value;
				OnPropertyChanged(nameof(IconPath));
			}
		}
		public string Label { get; private set; }
		public bool SizeIsVisible => false;
		public bool AllInfoParsed { get; private set; }

		private const string _defaultIconPath = "/Resources/Images/default_apk_icon.png";

		public InstalledPackage()
		{
			PackageName = string.Empty;
			PackagePath = string.Empty;
			_iconPath = _defaultIconPath;
			Label = string.Empty;
			AllInfoParsed = false;
		}

		public InstalledPackage(string packageName)
			: this()
		{
			PackageName = packageName;
			// The label falls back to the package name until an Apk supplies a display name.
			Label = PackageName;
		}

		public InstalledPackage(System.Collections.Generic.KeyValuePair<string, string> packagePathKeyValue)
			: this()
		{
			PackageName = packagePathKeyValue.Key;
			PackagePath = packagePathKeyValue.Value;
			Label = PackageName;
		}

		/// <summary>
		/// This constructor does not chain to the parameterless one, so it sets every property
		/// itself.
		/// </summary>
		public InstalledPackage(Apk apk)
		{
			PackageName = apk.PackageName;
			PackagePath = string.Empty;
			_iconPath = apk.IconPath;
			Label = apk.Name;
			AllInfoParsed = true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				// Raising only on a real change avoids redundant binding updates.
				if (_isChecked != value)
				{
					_isChecked = value;
					OnPropertyChanged(nameof(IsChecked));
				}
			}
		}

		public bool GetInfoFrom(Apk apk)
		{
			// A null apk changes nothing and just reports whether details were parsed earlier.
			if (apk is null)
				return AllInfoParsed;
			IconPath = apk.IconPath;
			Label = apk.Name;
			AllInfoParsed = true;
			return AllInfoParsed;
		}

		public bool IsDefaultIcon => IconPath.Equals(_defaultIconPath);

		public void SetDefaultIcon()
		{
			IconPath = _defaultIconPath;
		}
	}
}
