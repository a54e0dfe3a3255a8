/*
 * Asks for a device IMEI. A background task polls the device manager for IMEIs until one is found
 * or a time limit passes, then shows the manual entry box. Save writes non-blank values to the
 * device, and both Save and Cancel cancel the shared token source. The callback registered on that
 * token closes the window, so cancelling is how the dialog ends.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using App;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class ImeiIsRequiredViewModel : BaseInformationBoxViewModel
    {
        private readonly AndroidDevice _currentDevice;
        private readonly CancellationTokenSource _cancelTokenSource;

        /// <summary>
        /// This constructor leaves the device, the token source and the commands null.
        /// </summary>
        public ImeiIsRequiredViewModel()
        {
        }

        public ImeiIsRequiredViewModel(AndroidDevice currentDevice)
        {
            _currentDevice = currentDevice;
            _cancelTokenSource = new CancellationTokenSource();

            // Any call to Cancel on this source closes the window through this callback.
            _cancelTokenSource.Token.Register(() =>
            {
                Window.Close();
            });

            Title = Localization.Warning;

            EnterImeiManuallyCommand =  new MvvmCommand(EnterImeiManually);
            SaveImeiAndCloseWindowCommand = new MvvmCommand(SaveImeiAndCloseWindow);
            CancelCommand = new MvvmCommand(Cancel);

            StartImeiScanTimer();
        }

        public ICommand SaveImeiAndCloseWindowCommand { get; set; }
        public ICommand EnterImeiManuallyCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public string Imei
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public string Imei2
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool IsImeiErrorMessageVisible
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsImeiTextBoxVisible
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Only an empty or null value fails this check. Whitespace passes here but is then skipped
        /// by the assignment below.
        /// </summary>
        public bool IsImeiValid => !String.IsNullOrEmpty(Imei);

        private void SaveImeiAndCloseWindow(object execParam)
        {
            if (IsImeiValid)
            {
                // For input of only spaces, nothing is saved to the device but the window still
                // closes.
                if (!String.IsNullOrWhiteSpace(Imei))
                {
                    _currentDevice.Imei = Imei;
                }

                if (!String.IsNullOrWhiteSpace(Imei2))
                {
                    _currentDevice.Imei2 = Imei2;
                }

                _cancelTokenSource.Cancel();
                return;
            }

            IsImeiErrorMessageVisible = true;
        }

        private void EnterImeiManually(object execParam)
        {
            IsImeiTextBoxVisible = true;
        }

        private void Cancel(object execParam)
        {
            _cancelTokenSource.Cancel();
        }

        private void StartImeiScanTimer()
        {
            var scanTask = new Task(() =>
            {
                // The counter adds up the sleep time. For example, a 2-minute limit is 120000 ms,
                // which with a 1000 ms delay allows about 120 polls.
                var millisecondsToWait = TimeSpan.FromMinutes(AppConfig.ImeiScanMinutes).TotalMilliseconds;
                int counter = 0;
                while (!IsImeiValid && counter < millisecondsToWait)
                {
                    var imeis = ServiceLocator.DeviceManager.GetImeis(_currentDevice);
                    // Each pass overwrites both properties, including any text typed after
                    // EnterImeiManually showed the box.
                    Imei = imeis.FirstOrDefault();
                    Imei2 = imeis.ElementAtOrDefault(1);

                    Thread.Sleep(AppConfig.LongDelayMilliseconds);
                    counter += AppConfig.LongDelayMilliseconds;
                }

                // The box is shown whether or not an IMEI was found.
                IsImeiTextBoxVisible = true;
            }, _cancelTokenSource.Token);

            scanTask.Start();
        }
    }
}
