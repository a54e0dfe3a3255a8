/*
 * Turns one device data category into the localized caption for a transfer button, alongside a
 * checked flag that the view can bind to. The category is fixed when the object is built, and the
 * caption is looked up again on each read.
 */
using MVVMBase;
using PackageAssistant.Data.Enums;


namespace PackageAssistant.ViewModels.Controls
{
    public class TransferDataButtonViewModel : PackageAssistantBaseViewModel
    {
        /// <summary>
        /// Set only by the constructor, so an instance stays tied to one category.
        /// </summary>
        public DeviceDataType DeviceDataType { get; }

        /// <summary>
        /// Any enum value not matched below returns an empty string rather than throwing.
        /// </summary>
        private string GetCurrentMessage()
        {
            switch (DeviceDataType)
            {
                case DeviceDataType.Preparing:
                    return Localization.Preparing;
                case DeviceDataType.Contacts:
                    return Localization.Contacts;
                case DeviceDataType.CallHistory:
                    return Localization.CallHistory;
                case DeviceDataType.SMS:
                    return Localization.SMS;
                case DeviceDataType.Video:
                    return Localization.Videos;
                case DeviceDataType.Audio:
                    return Localization.Audio;
                case DeviceDataType.Photo:
                    return Localization.Photos;
                case DeviceDataType.Applications:
                    return Localization.Applications;
                case DeviceDataType.ViberWhatsApp:
                    return Localization.ViberWhatsApp;
                case DeviceDataType.Completion:
                    return Localization.Completion;
                default:
                    return string.Empty;
            }
        }

        public TransferDataButtonViewModel(DeviceDataType deviceDataType)
        {
            DeviceDataType = deviceDataType;
        }

        /// <summary>
        /// This getter holds no cache, so every read goes through the current Localization values.
        /// </summary>
        [DependsOnProperty(nameof(Localization))]
        public string Message => GetCurrentMessage();

        /// <summary>
        /// Stored through the base class's GetValue and SetValue under this property's name.
        /// </summary>
        public bool IsChecked
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
    }
}
