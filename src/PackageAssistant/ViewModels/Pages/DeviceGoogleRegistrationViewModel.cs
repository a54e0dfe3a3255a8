/*
 * Backs a form page that collects the personal details for registering a Google account on one
 * Android device, checks each field as it is entered and then starts the registration. Each field
 * setter accepts or ignores the new value and writes a per-field error message.
 * GoogleRegistrationAsync reads those messages and values, refuses to start while any field is
 * empty or any error message is set, and then hands an AccountRegistrationData to the device
 * manager. The cancellation source is shared between GoogleRegistrationAsync and
 * CancelGoogleRegistrationAsync; the cancel command replaces it after cancelling so a later run
 * starts with a fresh token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Controls.Information;
using System.Windows.Input;
using MVVMBase;
using Plugin.Localization;
using MVVMBase.Commands;
using PackageAssistant.DI.Interfaces;
using App;

namespace PackageAssistant.ViewModels.Pages
{
    public class DeviceGoogleRegistrationViewModel : PackageAssistantBaseViewModel
    {
        /// <summary>
        /// Patterns are built once in the constructor and reused by the setters and validation
        /// below.
        /// </summary>
        private readonly Regex _loginRegex;
        private readonly Regex _phoneNumberRegex;
        private readonly Regex _passwordRegex;
        private readonly Regex _birthdayDateRegex;
        private readonly Regex _numberRegex;
        private readonly Regex _nameAndSurnameRegex;
        private readonly Regex _lettersRegex;
        private readonly Regex _digitsRegex;

        private string createPassword;
        private string confirmPassword;
        private string phoneNumber;
        /// <summary>
        /// Day and year are held as ints, where 0 means no value; their string properties turn 0
        /// into an empty string.
        /// </summary>
        private int birthDay;
        private Month birthMonth;
        private int birthYear;

        /// <summary>
        /// Its token is handed to the running registration, and CancelGoogleRegistrationAsync
        /// cancels it.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        /// <summary>
        /// Rebuilt from the current field values on each registration attempt.
        /// </summary>
        private AccountRegistrationData googleRegistrationData;

        private readonly AndroidDevice _currentDevice;

        #region commands

        public ICommand GenerateLoginCommand { get; }

        public ICommand GoogleRegistrationCommand { get; }

        public ICommand CancelGoogleRegistrationCommand { get; }

        #endregion

        #region properties

        public string NameErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string SurnameErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string LoginErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string CreatePasswordErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string ConfirmPasswordErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string PhoneNumberErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string BirthDayErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string BirthYearErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Holds the form-wide status line: empty fields, field errors, cancellation or failure of
        /// the registration.
        /// </summary>
        [DependsOnProperty(nameof(PackageAssistantBaseViewModel.Localization))]
        public string NotAllFieldsAreFillingError
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Name
        {
            get => GetValue<string>();
            // Empty input is stored with a fill-in error; text made only of Latin or Cyrillic
            // letters is stored and clears the error; any other input is ignored, so the previous
            // value and message stay.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    NameErrorMessage = Localization.FillInTheField;
                    SetValue(value);
                }
                else if (_nameAndSurnameRegex.IsMatch(value))
                {
                    NameErrorMessage = String.Empty;
                    SetValue(value);
                }
            }
        }

        public string Surname 
        {
            get => GetValue<string>();
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SurnameErrorMessage = Localization.FillInTheField;
                    SetValue(value);
                }
                else if (_nameAndSurnameRegex.IsMatch(value))
                {
                    SurnameErrorMessage = String.Empty;
                    SetValue(value);
                }
            }
        }

        public string Login
        {
            get => GetValue<string>();
            // Empty input is stored with an error; input of Latin letters, digits, dot, underscore
            // and hyphen is stored; anything else is ignored.
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    LoginErrorMessage = Localization.FillInTheField;
                    SetValue(value);
                }
                else if (_loginRegex.IsMatch(value))
                {
                    LoginErrorMessage = String.Empty;
                    SetValue(value);
                }

                // Login here is the stored value, which is still the previous one when the new
                // input was rejected. For example, "ab" is stored and then gets the six-symbol
                // error because its length is 2.
                if (value.Length < 6 && Login != String.Empty)
                {
                    LoginErrorMessage = Localization.ShouldBeMoreThanSixSumbols;
                }
            }
        }

        public string CreatePassword
        {
            get => createPassword;
            // The checks run in order and later ones overwrite the message: letters-and-digits,
            // then empty, then length. For "abcdefgh" the letters-and-digits error is set, and the
            // length check (8 is not below 8) leaves it in place.
            set
            {
                CreatePasswordErrorMessage = String.Empty;

                if(!_lettersRegex.IsMatch(value) || !_digitsRegex.IsMatch(value))
                {
                    CreatePasswordErrorMessage = Localization.PasswordShouldContainLettersAndNumbers;
                }

                // Only empty input or input with no whitespace is stored; other input leaves
                // createPassword unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    CreatePasswordErrorMessage = Localization.FillInTheField;
                    createPassword = value;
                }
                else if (_passwordRegex.IsMatch(value))
                {
                    if (value.Length < 8)
                    {
                        CreatePasswordErrorMessage = Localization.ShouldBeMoreThanEightSymbols;
                    }

                    else if (value != ConfirmPassword && ConfirmPassword != null)
                    {
                        ConfirmPasswordErrorMessage = Localization.PasswordsIsNotEquals;
                    }
                    else if (value == ConfirmPassword)
                    {
                        ConfirmPasswordErrorMessage = "";
                    }
                    createPassword = value;
                }
            }
        }

        public string ConfirmPassword
        {
            get => confirmPassword;
            // Same checks as CreatePassword, but a mismatch is reported here only, and
            // CreatePasswordErrorMessage is not touched.
            set
            {
                ConfirmPasswordErrorMessage = "";

                if (!_lettersRegex.IsMatch(value) || !_digitsRegex.IsMatch(value))
                {
                    ConfirmPasswordErrorMessage = Localization.PasswordShouldContainLettersAndNumbers;
                }

                if (string.IsNullOrEmpty(value))
                {
                    ConfirmPasswordErrorMessage = Localization.FillInTheField;
                    confirmPassword = value;
                }
                else if (_passwordRegex.IsMatch(value))
                {
                    if (value.Length < 8)
                    {
                        ConfirmPasswordErrorMessage = Localization.ShouldBeMoreThanEightSymbols;
                    }

                    else if (value != CreatePassword && CreatePassword != null)
                    {
                        ConfirmPasswordErrorMessage = Localization.PasswordsIsNotEquals;
                    }

                    confirmPassword = value;
                }
            }
        }

        public string BirthDay
        {
            get
            {
                if(birthDay == 0)
                {
                    return "";
                }
                else
                {
                    return birthDay.ToString();
                }
            }
            // Digits-only input is parsed. Input too large for int fails TryParse and becomes
            // int.MaxValue, so it exceeds every month limit below.
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    BirthDayErrorMessage = Localization.FillInTheField;
                    birthDay = 0;
                }
                else if (_numberRegex.IsMatch(value))
                {
                    BirthDayErrorMessage = "";
                    birthDay = int.TryParse(value, out var day) ? day : int.MaxValue;
                }
                
                // The day is checked against the upper bound of the selected month. For example,
                // 31 with April gives an error. February allows 29 in every year, and no lower
                // bound is checked, so "0" passes but reads back as empty.
                if (!string.IsNullOrEmpty(value) && _numberRegex.IsMatch(value))
                {
                    switch (BirthMonth)
                    {
                        case Month.January:
                        case Month.March:
                        case Month.May:
                        case Month.July:
                        case Month.August:
                        case Month.October:
                        case Month.December:
                            if (birthDay > 31)
                            {
                                BirthDayErrorMessage = Localization.IncorrectInput;
                            }
                            break;
                        case Month.February:
                            if (birthDay > 29)
                            {
                                BirthDayErrorMessage = Localization.IncorrectInput;
                            }
                            break;
                        case Month.April:
                        case Month.June:
                        case Month.September:
                        case Month.November:
                            if (birthDay > 30)
                            {
                                BirthDayErrorMessage = Localization.IncorrectInput;
                            }
                            break;
                    }
                }
                
            }
        }

        public string BirthYear
        {
            get
            {
                if (birthYear == 0)
                {
                    return "";
                }
                else
                {
                    return birthYear.ToString();
                }
            }
            // Non-digit input is ignored and leaves the stored year and message as they were.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    BirthYearErrorMessage = Localization.FillInTheField;
                    birthYear = 0;
                }
                else if (_numberRegex.IsMatch(value))
                {
                    BirthYearErrorMessage = "";
                    birthYear = int.TryParse(value, out var year) ? year : int.MaxValue;
                }
                // With the current year Y, years Y-120 through Y are accepted. The inner guard
                // keeps the empty case (year 0) showing only the fill-in message.
                if (birthYear < DateTime.Now.Year - 120 || birthYear > DateTime.Now.Year)
                {
                    if (!string.IsNullOrEmpty(value) && _numberRegex.IsMatch(value))
                    {
                        BirthYearErrorMessage = Localization.IncorrectInput;
                    }
                }
            }
        }

        [DependsOnProperty(nameof(PackageAssistantBaseViewModel.Localization))]
        public MonthInfo[] Monthes
        {
            // A new array is built on every read, so labels come from the Localization current at
            // that moment.
            get
            {
                var monthes = new MonthInfo[12]
                {
                    new MonthInfo (Localization.January, Month.January),
                    new MonthInfo (Localization.February, Month.February),
                    new MonthInfo (Localization.March, Month.March),
                    new MonthInfo (Localization.April, Month.April),
                    new MonthInfo (Localization.May, Month.May),
                    new MonthInfo (Localization.June, Month.June),
                    new MonthInfo (Localization.July, Month.July),
                    new MonthInfo (Localization.August, Month.August),
                    new MonthInfo (Localization.September, Month.September),
                    new MonthInfo (Localization.October, Month.October),
                    new MonthInfo (Localization.November, Month.November),
                    new MonthInfo (Localization.December, Month.December)
                };
                return monthes;
            }
        }

        public Month BirthMonth
        {
            get
            {
                return birthMonth;
            }
            // Re-runs the BirthDay setter with the stored day so that an already entered day is
            // checked against the newly chosen month's limit.
            set
            {
                birthMonth = value;
                BirthDay = birthDay.ToString();
            }
        }

        public string PhoneNumber
        {
            get => phoneNumber;
            // Accepts only digits and '+'; other input is ignored and keeps the previous number
            // and message.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    PhoneNumberErrorMessage = Localization.FillInTheField;
                    phoneNumber = value;
                }
                else if (_phoneNumberRegex.IsMatch(value))
                {
                    PhoneNumberErrorMessage = String.Empty;
                    phoneNumber = value;
                }

                // Runs only for stored, non-empty input. For example, "0123456789" has 10
                // characters and gets the length error, while an 11-character entry passes.
                if (value.Length < 11 && !string.IsNullOrEmpty(value) && _phoneNumberRegex.IsMatch(value))
                {
                    PhoneNumberErrorMessage = Localization.PhoneNumberShouldConsistOf;
                }
            }
        }

        [DependsOnProperty(nameof(PackageAssistantBaseViewModel.Localization))]
        public LocalizedGenderInfo[] Genders
        {
            get
            {
                // Like Monthes, this is rebuilt on each read; Unselected is one of the offered
                // choices.
                var genders = new LocalizedGenderInfo[3]
                {
                    new LocalizedGenderInfo (Localization.Male, Data.Enums.Gender.Male),
                    new LocalizedGenderInfo (Localization.Female, Data.Enums.Gender.Female),
                    new LocalizedGenderInfo (Localization.Unselected, Data.Enums.Gender.Unselected),
                };
                return genders;
            }
        }

        /// <summary>
        /// Plain auto-property: setting it does not validate anything, and it is only checked for
        /// emptiness before registration.
        /// </summary>
        public string CurrentGender { get; set; }

        /// <summary>
        /// Depends only on Name and Surname, so other empty fields do not disable it;
        /// GoogleRegistrationAsync checks those.
        /// </summary>
        [DependsOnProperty(nameof(Name), nameof(Surname))]
        public bool IsEnabled => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Surname);

        public bool IsPreparing
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Checks the eight per-field messages; NotAllFieldsAreFillingError is not included because
        /// it only reports the outcome of this check.
        /// </summary>
        private bool IsErrorsInFields => !string.IsNullOrEmpty(NameErrorMessage) ||
                                        !string.IsNullOrEmpty(SurnameErrorMessage) ||
                                        !string.IsNullOrEmpty(LoginErrorMessage) ||
                                        !string.IsNullOrEmpty(CreatePasswordErrorMessage) ||
                                        !string.IsNullOrEmpty(ConfirmPasswordErrorMessage) ||
                                        !string.IsNullOrEmpty(PhoneNumberErrorMessage) ||
                                        !string.IsNullOrEmpty(BirthDayErrorMessage) ||
                                        !string.IsNullOrEmpty(BirthYearErrorMessage);

        /// <summary>
        /// Checks ConfirmPassword rather than CreatePassword, because the confirmation is the value
        /// sent in the registration data.
        /// </summary>
        private bool IsEmptyFields => string.IsNullOrEmpty(Name) ||
                                        string.IsNullOrEmpty(Surname) ||
                                        string.IsNullOrEmpty(Login) ||
                                        string.IsNullOrEmpty(ConfirmPassword) ||
                                        string.IsNullOrEmpty(PhoneNumber) ||
                                        string.IsNullOrEmpty(CurrentGender) ||
                                        string.IsNullOrEmpty(BirthDay) ||
                                        string.IsNullOrEmpty(BirthYear);
        #endregion

        /// <summary>
        /// Always throws, so an instance can only be created with a device.
        /// </summary>
        public DeviceGoogleRegistrationViewModel()
        {
            throw new ArgumentNullException(nameof(_currentDevice));
        }

        /// <summary>
        /// Regexes are built before the commands and fields because the property setters depend on
        /// them.
        /// </summary>
        public DeviceGoogleRegistrationViewModel(AndroidDevice currentDevice)
        {
            _loginRegex = new Regex("^[a-zA-Z0-9._-]+$");
            _phoneNumberRegex = new Regex("^[+0-9]+$");
            _lettersRegex = new Regex(@"[a-zA-Zа-яА-Я]+");
            _digitsRegex = new Regex(@"[0-9]+");
            _passwordRegex = new Regex("^[a-zA-Z0-9\\S]+$");
            _numberRegex = new Regex("^[0-9]+$");
            _nameAndSurnameRegex = new Regex("^[a-zA-Zа-яА-Я]+$");
            _birthdayDateRegex = new Regex("[0-9]{2}-[0-9]{2}-[0-9]{4}");

            GenerateLoginCommand = new MvvmCommand(GenerateLogin);
            GoogleRegistrationCommand = new MvvmCommand(GoogleRegistrationAsync);
            CancelGoogleRegistrationCommand = new MvvmCommand(CancelGoogleRegistrationAsync);

            _currentDevice = currentDevice;

            cancelTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Goes through the Login setter, so the generated value is validated like typed input. For
        /// example, "Ann" and "Lee" give "Ann.Lee", which has 7 characters and is accepted. A name
        /// with Cyrillic letters fails the login pattern, and Login is left unchanged.
        /// </summary>
        public void GenerateLogin(object executeParam)
        {
            Login = $"{Name}.{Surname}";
        }

        public async Task GoogleRegistrationAsync(object executeParam)
        {
            // The data is built before validation. The month is the enum's underlying value plus
            // one, so a zero-based month enum maps to 1 through 12.
            googleRegistrationData = new AccountRegistrationData(Name, Surname, CurrentGender, Login, ConfirmPassword, PhoneNumber, BirthDay, (Convert.ToInt32(BirthMonth) + 1), BirthYear);

            // Empty fields are checked before field errors, so the empty-field message wins when
            // both apply.
            if (IsEmptyFields)
            {
                NotAllFieldsAreFillingError = Localization.NotAllFieldsAreFilling;
                return;
            }

            if (IsErrorsInFields)
            {
                NotAllFieldsAreFillingError = Localization.FieldsAreFillingWithErrors;
                return;
            }

            // When the device reports an error from changing its USB app-verification setting, the
            // user is asked whether to continue, and the registration stops unless the continue
            // button was clicked. Only when there is no such error is the lock screen checked and
            // the unlock dialog awaited.
            if (_currentDevice.ChangeVerifyAppsOverUSBDisableMessageHaveError)
            {
                if (!(await ErrorDialogBuilder.ShowDataTransferErrorAsync(_currentDevice.Name, false)).ContinueButtonWasClicked)
                {
                    return;
                }
            }

            else if (ServiceLocator.DeviceManager.CheckIsScreenLocked(_currentDevice))
            {
                await DialogPresenter.ShowUnlockSuccess(_currentDevice.Name);
            }
            // Cleared only after every check has passed and the dialogs are done, so a stale
            // message stays until the registration actually starts.
            NotAllFieldsAreFillingError = string.Empty;

            try
            {
                // IsPreparing is set inside try so the finally block resets it on success, on a
                // caught failure, or on an exception that propagates.
                IsPreparing = true;

                if (ServiceLocator.SettingManager.GlobalSettings.AllowMarketingOffers && ServiceLocator.MarketingManager.GetMarketingOffers().Count() > 0)
                {
                    // Not awaited, so the prompt shows while registration continues; 4000 is
                    // passed as given.
                    DialogPresenter.ShowEarnMoneyPrompt(_currentDevice, 4000);
                }

                // Reads the token from the field at call time, so it belongs to whichever source
                // the cancel command has not yet replaced.
                await ServiceLocator.DeviceManager.RunGoogleRegistrationAsync(_currentDevice, googleRegistrationData, cancelTokenSource.Token);

                IUIManager uiManager = ServiceLocator.UIManager;
                InformationBoxViewModel informationBoxViewModel = new InformationBoxViewModel();

                informationBoxViewModel.Title = Localization.Messages;
                informationBoxViewModel.Message = Localization.GoogleRegistrationHadSuccess;
                await uiManager.ShowInformationBox(informationBoxViewModel);

            }
            catch (OperationCanceledException)
            {
                NotAllFieldsAreFillingError = Localization.OperationWasCanceledByUser;
            }
            catch (GoogleRegistrationException)
            {
                NotAllFieldsAreFillingError = Localization.SomethingWentWrong;
            }
            finally
            {
                IsPreparing = false;
            }
        }

        /// <summary>
        /// Runs as async void because it is bound as a command handler, so exceptions from the
        /// dialog are not returned to a caller.
        /// </summary>
        public async void CancelGoogleRegistrationAsync(object executeParam)
        {
            var messageWithYesNoButtonBoxViewModel = await ConfirmationDialogs.ConfirmCancelProcess();

            if (messageWithYesNoButtonBoxViewModel.YesButtonWasClicked)
            {
                // The order matters: Cancel signals the token held by the running registration,
                // Dispose releases the old source, and the new source ensures later registrations
                // do not read the token of a disposed, already-cancelled source.
                IsPreparing = false;
                cancelTokenSource.Cancel();
                cancelTokenSource.Dispose();
                cancelTokenSource = new CancellationTokenSource();
            }
        }
    }
}
