/*
 * Wraps a StorageTransferType value so a view can show its name in the current language. The
 * constructor subscribes to the app-wide ChangeLocalization event, and the handler raises
 * PropertyChanged for LocalizedName so that bindings read the text again. The finalizer removes
 * that subscription.
 */
using PackageAssistant.Data.Enums;
using PackageAssistant.Properties;
using System.ComponentModel;
using App;
using Plugin.Localization;

namespace PackageAssistant.ViewModels.Controls
{
    public class LocalizedStorageTransferType : INotifyPropertyChanged
    {
        public StorageTransferType TransferType { get; }

        /// <summary>
        /// The text is looked up in CrossLocalization's current dynamic strings on every read, so
        /// it follows the active culture. Any enum value not listed in the switch yields an empty
        /// string.
        /// </summary>
        public string LocalizedName
        {
            get
            {
                switch (TransferType)
                {
                    case StorageTransferType.Bouth:
                        return CrossLocalization.Current.Dynamic.All;
                    case StorageTransferType.External:
                        return CrossLocalization.Current.Dynamic.ExternalMemory;
                    case StorageTransferType.Internal:
                        return CrossLocalization.Current.Dynamic.InternalMemory;
                    default:
                        return string.Empty;
                }
            }
        }
        
        private void ChangeLocalizationHendler(object sender, System.EventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LocalizedName)));
        }

        public LocalizedStorageTransferType(StorageTransferType transferType)
        {
            TransferType = transferType;
            PackageAssistantApp.ChangeLocalization += ChangeLocalizationHendler;
        }

        ~LocalizedStorageTransferType()
        {
            PackageAssistantApp.ChangeLocalization -= ChangeLocalizationHendler;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
