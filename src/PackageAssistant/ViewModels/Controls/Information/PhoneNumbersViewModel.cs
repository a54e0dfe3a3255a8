/*
 * Edits the two phone numbers of one Android device. The constructor copies them into bindable
 * properties. The setters drop any text that is neither empty nor matching the pattern. Saving
 * writes back to the device only when each number is empty or exactly 13 characters. The reset
 * commands reload number 1 from the device manager's active number and clear number 2.
 */
using MVVMBase;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Pages;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class PhoneNumbersViewModel : BaseInformationBoxViewModel
    {
        private readonly AndroidDevice _currentDevice;
        private readonly Regex _phoneNumberRegex;

        /// <summary>
        /// Leaves the device, regex and commands null. Setting a non-empty number then throws, so
        /// only the device constructor gives a working editor.
        /// </summary>
        public PhoneNumbersViewModel()
        {

        }

        public PhoneNumbersViewModel(AndroidDevice androidDevice)
        {
            _currentDevice = androidDevice;
            // The first character is '+' or a digit and the rest are digits. Partial input such as
            // "+38" or a lone "+" passes, so typing is not blocked; length is checked separately
            // by IsPhoneNumberValid.
            _phoneNumberRegex = new Regex(@"^[+\d]\d*$");
            Title = _currentDevice.Name;
            // These go through the setters, so a stored device number that fails the pattern is
            // not copied in.
            PhoneNumber1 = _currentDevice.PhoneNumber1;
            PhoneNumber2 = _currentDevice.PhoneNumber2;
            SaveAndCloseWindowCommand = new MvvmCommand(SaveAndCloseWindow);
            ResetPhoneNumber1Command = new MvvmCommand(ResetPhoneNumber1);
            ResetPhoneNumber2Command = new MvvmCommand(ResetPhoneNumber2);
        }

        #region Commands

        public ICommand SaveAndCloseWindowCommand { get; set; }
        public ICommand ResetPhoneNumber1Command { get; set; }
        public ICommand ResetPhoneNumber2Command { get; set; }

        #endregion

        public string PhoneTextBoxPlaceholder
        {
            get { return "+380123456789"; }
        }
        /// <summary>
        /// Thirteen characters is the placeholder's length: '+' plus twelve digits.
        /// </summary>
        public int PhoneNumberLength
        {
            get { return 13; }
        }

        public string PhoneNumber1
        {
            get { return GetValue<string>(); }
            set
            {
                // A rejected value is ignored without notice, and the property keeps its previous
                // value.
                if (string.IsNullOrEmpty(value) || _phoneNumberRegex.IsMatch(value))
                {
                    SetValue(value);
                }
            }
        }
        public string PhoneNumber2
        {
            get { return GetValue<string>(); }
            set
            {
                if (string.IsNullOrEmpty(value) || _phoneNumberRegex.IsMatch(value))
                {
                    SetValue(value);
                }
            }
        }

        [DependsOnProperty(nameof(PhoneNumber1))]
        public bool IsPhoneNumber1Valid
        {
            get
            {
                return IsPhoneNumberValid(PhoneNumber1);
            }
        }
        [DependsOnProperty(nameof(PhoneNumber2))]
        public bool IsPhoneNumber2Valid
        {
            get
            {
                return IsPhoneNumberValid(PhoneNumber2);
            }
        }
        /// <summary>
        /// Not marked as depending on either number. SaveAndCloseWindow raises its change
        /// explicitly when validation fails.
        /// </summary>
        public bool IsDataValid
        {
            get
            {
                return IsPhoneNumber1Valid && IsPhoneNumber2Valid;
            }
        }

        private void SaveAndCloseWindow(object execParam)
        {
            if (!IsDataValid)
            {
                // On failure, raise the notification so the view can show the invalid state, and
                // keep the dialog open.
                OnPropertyChanged(nameof(IsDataValid));
                return;
            }

            if (IsPhoneNumber1Valid)
            {
                // Empty text is stored on the device as null. The device object is changed
                // directly, and no save call is made here.
                _currentDevice.PhoneNumber1 = string.IsNullOrEmpty(PhoneNumber1) ? null : PhoneNumber1;
            }
            if (IsPhoneNumber2Valid)
            {
                _currentDevice.PhoneNumber2 = string.IsNullOrEmpty(PhoneNumber2) ? null : PhoneNumber2;
            }

            CloseCommand.Execute(null);
        }

        private void ResetPhoneNumber1(object execParam)
        {
            // Goes through the setter, so an active number that fails the pattern leaves number 1
            // unchanged.
            PhoneNumber1 = ServiceLocator.DeviceManager.GetActivePhoneNumber(_currentDevice);
        }
        private void ResetPhoneNumber2(object execParam)
        {
            // Null passes the setter's empty check, so this clears number 2.
            PhoneNumber2 = null;
        }

        private bool IsPhoneNumberValid(string phoneNumber)
        {
            // Empty counts as valid, so either number may be left blank. For example,
            // "+38012345678" (12 characters) fails and "+380123456789" passes; thirteen digits
            // without '+' also pass.
            return string.IsNullOrEmpty(phoneNumber) || phoneNumber.Length == PhoneNumberLength;
        }
    }
}
