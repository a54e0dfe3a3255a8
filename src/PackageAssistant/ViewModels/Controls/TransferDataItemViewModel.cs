/*
 * Tracks the progress and status of one transferred data category for display. A transfer process
 * feeds it through StartProcess, the two SetStatus overloads, Report, SendNotification and
 * CompleteProcess. Counts are in items for SMS, call history and contacts and in bytes for the
 * other types, and the percent and progress text come from AlreadyTransferredCount over
 * ForTransferCount. In two-phase mode the first StartProcess begins a downloading phase and the
 * next begins an uploading phase that keeps the counters, so one bar covers both halves and only
 * the second CompleteProcess sets Ready or Failed. Notifications that match no known prefix are
 * collected and shown on demand as a description of what went wrong.
 */
using App;
using MVVMBase.Commands;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Controls.Information;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Controls
{
    public class TransferDataItemViewModel : TinyPackageAssistantBaseViewModel, DataItemProgress, IProcessReporter, IProgressReporter, IProgress<Double>
    {
        /// <summary>
        /// Owner whose IsNeedCheckSms flag is set by a needSMS notification and cleared by the next
        /// string status update or by completion; may be null.
        /// </summary>
        private readonly IDataItemOwner _needCheckSmsDelegate;
        private TransferDataMessage _messageType;
        private long _alreadyTransferredCount;
        private long _forTransferCount;
        /// <summary>
        /// Number of StartProcess calls; 1 marks the first, downloading phase and any other value a
        /// later phase.
        /// </summary>
        private byte _startsInfoReceiverCount;
        /// <summary>
        /// When true, a downloading phase and then an uploading phase share one progress bar.
        /// </summary>
        private bool _isNeedShowProcessTwice;
        /// <summary>
        /// Accumulates unrecognized notifications, one per line, for the description shown by
        /// ShowMoreInfo.
        /// </summary>
        private StringBuilder _messageBuilder;
        private long _successCount;
        /// <summary>
        /// Text placed between the percent and the success count in ProcessInfoString: a lowercased
        /// phase word in two-phase mode, or the count text from a Counts notification.
        /// </summary>
        private string _prefixMessage;
        /// <summary>
        /// Base value that Report adds the current file's transferred bytes to, set by the
        /// three-argument SetStatus.
        /// </summary>
        private long _startCountOfProcess;
        /// <summary>
        /// Size of the file in progress, from a CurrentFileSize notification; while it is 0, Report
        /// does nothing.
        /// </summary>
        private long _currentFileSize;
        private Regex _transferFilesProcessRegex;

        public DeviceDataType DeviceDataType { get; }
        
        public TransferDataItemViewModel(DeviceDataType type, bool isNeedShowProcessTwice = false) : this(type, null, isNeedShowProcessTwice)
        {
        }

        public TransferDataItemViewModel(DeviceDataType type, IDataItemOwner needCheckSmsDelegate, bool isNeedShowProcessTwice = false)
            : this(type, TransferDataMessage.Pending, needCheckSmsDelegate, isNeedShowProcessTwice)
        {
        }

        public TransferDataItemViewModel(DeviceDataType dataType, TransferDataMessage messageType,
            IDataItemOwner needCheckSmsDelegate, bool isNeedShowProcessTwice = false)
        {
            DeviceDataType = dataType;
            MessageType = messageType;
            _alreadyTransferredCount = 0;
            // A starting total of 1 rather than 0 makes the percent read 0 instead of 100 before a
            // real total arrives.
            _forTransferCount = 1;
            _successCount = 0;
            _needCheckSmsDelegate = needCheckSmsDelegate;
            _isNeedShowProcessTwice = isNeedShowProcessTwice;
            _messageBuilder = new StringBuilder();
            _prefixMessage = string.Empty;
            _startCountOfProcess = 0;
            _currentFileSize = 0;
            _transferFilesProcessRegex = new Regex("[0-9]+");
            ShowMoreInfoCommand = new MvvmCommand(ShowMoreInfo);
            ShowInfoButton = false;
        }

        public ICommand ShowMoreInfoCommand { get; }

        protected override void ChangeLocalization(object obj, EventArgs args)
        {
            base.ChangeLocalization(obj, args);
            // The phase word is rebuilt in the new language, chosen by whether only the first
            // start has happened.
            if (_isNeedShowProcessTwice)
                _prefixMessage = (_startsInfoReceiverCount == 1 ? Localization.Downloading.ToLower() : Localization.Uploading.ToLower());

            OnPropertyChanged(nameof(StatusMessage), nameof(DeviceDataTypeMessage), nameof(ProcessInfoString));
        }

        /// <summary>
        /// Integer percent, truncated, and a zero total reads as 100; for example 250 of 1000 gives
        /// 25.
        /// </summary>
        private int CurrentPersantege => ForTransferCount == 0 ? 100 : (int)(100 * AlreadyTransferredCount / ForTransferCount);
        /// <summary>
        /// Message-like types are counted in items, and every other type in bytes formatted with
        /// one decimal place and a unit.
        /// </summary>
        private string ForTransferString =>
            DeviceDataType == DeviceDataType.SMS || DeviceDataType == DeviceDataType.CallHistory || DeviceDataType == DeviceDataType.Contacts
                ? ForTransferCount.ToString()
                : ByteSizeFormatter.FormatBytesWithUnit(ForTransferCount, 1);
        private string SuccessCountString =>
            DeviceDataType == DeviceDataType.SMS || DeviceDataType == DeviceDataType.CallHistory || DeviceDataType == DeviceDataType.Contacts
                ? _successCount.ToString()
                : ByteSizeFormatter.FormatByteSize(_successCount, 1);

        public TransferDataMessage MessageType
        {
            get => _messageType;
            set
            {
                _messageType = value;
                OnPropertyChanged(nameof(MessageType), nameof(StatusMessage));
            }
        }

        /// <summary>
        /// Text for the current MessageType; any value not listed gives an empty string.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                switch (MessageType)
                {
                    case TransferDataMessage.Pending:
                        return Localization.Pending;
                    case TransferDataMessage.InProcess:
                        return Localization.InProcess;
                    case TransferDataMessage.Downloading:
                        return Localization.Downloading;
                    case TransferDataMessage.Uploading:
                        return Localization.Uploading;
                    case TransferDataMessage.Ready:
                        return Localization.Ready;
                    case TransferDataMessage.Failed:
                        return Localization.Failed;
                    default:
                        return string.Empty;
                }
            }
        }

        public string DeviceDataTypeMessage
        {
            get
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
        }

        public long AlreadyTransferredCount
        {
            get => _alreadyTransferredCount;
            set
            {
                _alreadyTransferredCount = value;
                OnPropertyChanged(nameof(AlreadyTransferredCount), nameof(ProcessInfoString));
            }
        }
        public long ForTransferCount
        {
            get => _forTransferCount;
            set
            {
                _forTransferCount = value;
                OnPropertyChanged(nameof(CurrentPersantege), nameof(ForTransferCount), nameof(ForTransferString), nameof(ProcessInfoString));
            }
        }

        public string ProcessInfoString

        {
            get
            {
                // Until the item leaves Pending the text is just 0%, whatever counts have already
                // been received.
                if (_messageType != TransferDataMessage.Pending)
                    return $"{CurrentPersantege}% {_prefixMessage} {SuccessCountString} {Localization.From} {ForTransferString}";
                return "0%";
            }
        }
        public bool ShowInfoButton { get; private set; }

        /// <summary>
        /// Shows the collected notifications in a dialog; the text is a snapshot taken when the
        /// command runs.
        /// </summary>
        private async Task ShowMoreInfo(object value)
        {
            var manager = ServiceLocator.UIManager;
            var information = new TextInformationBoxViewModel()
            {
                Title = Localization.Description,
                TextTitle = Localization.WhatWentWrong,
                Message = _messageBuilder.ToString(),
                WindowMaxWidth = 500,
            };

            await manager.ShowTextInformationBox(information);
        }

        public void SetMessageType(TransferDataMessage messageType)
        {
            MessageType = messageType;
        }

        /// <summary>
        /// Called at the start of each phase. _successCount is reset every time so that the next
        /// SetStatus sees progress again.
        /// </summary>
        public void StartProcess(long allCount)
        {
            _startsInfoReceiverCount++;
            _successCount = 0;
            // A later start in two-phase mode only switches to the uploading word. It leaves
            // AlreadyTransferredCount and ForTransferCount as the first phase left them, so the
            // second half continues from there.
            if (_startsInfoReceiverCount != 1 && _isNeedShowProcessTwice)
            {
                _prefixMessage = Localization.Uploading.ToLower();
                MessageType = TransferDataMessage.InProcess;

                return;
            }
            else if (_isNeedShowProcessTwice)
                _prefixMessage = Localization.Downloading.ToLower();
            MessageType = TransferDataMessage.InProcess;
            AlreadyTransferredCount = 0;
            ForTransferCount = allCount;
        }

        /// <summary>
        /// Takes progress as success:all; a missing or non-numeric part makes the array indexing or
        /// long.Parse throw.
        /// </summary>
        public void SetStatus(string progress)
        {
            if (_needCheckSmsDelegate?.IsNeedCheckSms == true)
            {
                _needCheckSmsDelegate.IsNeedCheckSms = false;
            }

            string[] messages = progress.Split(':');
            long success = long.Parse(messages[0]);
            long all = long.Parse(messages[1]);
            // In two-phase mode each phase fills half the bar. With ForTransferCount 100, success
            // 40 gives 20 in the first phase, and 20 plus 50, or 70, in the second phase.
            long count = _isNeedShowProcessTwice ? success / 2 : success;

            if (_startsInfoReceiverCount != 1)
                count += _isNeedShowProcessTwice ? ForTransferCount / 2 : success;

            // Both values only move forward, so a report with a smaller success or total than
            // already seen leaves that value unchanged.
            if (_successCount < success)
            {
                _successCount = success;
                AlreadyTransferredCount = count;
            }
            if (ForTransferCount < all)
            {
                ForTransferCount = all;
            }
        }
        /// <summary>
        /// Sets the counters directly, with no phase halving, and records count as the base for
        /// per-file Report updates.
        /// </summary>
        public void SetStatus(long count, long all, long success)
        {
            AlreadyTransferredCount = _successCount = success;
            _startCountOfProcess = count;
            ForTransferCount = all;
        }
        public void CompleteProcess(bool result)
        {
            // The end of the downloading phase is ignored, so the item stays in process until the
            // uploading phase completes.
            if (_isNeedShowProcessTwice && _startsInfoReceiverCount == 1)
            {
                return;
            }
            if (result == true)
            {
                MessageType = TransferDataMessage.Ready;
            }
            else
            {
                MessageType = TransferDataMessage.Failed;
            }
            if (_needCheckSmsDelegate != null && _needCheckSmsDelegate.IsNeedCheckSms)
            {
                _needCheckSmsDelegate.IsNeedCheckSms = false;
            }
        }

        /// <summary>
        /// Dispatches on the text: needSMS raises the owner's flag, Counts and CurrentFileSize
        /// carry values, and anything else is kept as an error detail. A needSMS message with no
        /// owner falls through to the later checks.
        /// </summary>
        public void SendNotification(string notification)
        {
            if (notification.Contains("needSMS") &&  _needCheckSmsDelegate != null)
            {
                _needCheckSmsDelegate.IsNeedCheckSms = true;
            }
            else if (notification.StartsWith("Counts:"))
            {
                // Drops the 7-character Counts: prefix and replaces each remaining colon with the
                // localized from word, adding no spaces.
                _prefixMessage = notification.Substring(7).Replace(":", Localization.From);
                 OnPropertyChanged(nameof(ProcessInfoString));
            }
            else if (notification.StartsWith("CurrentFileSize:"))
            {
                // Skips the 16-character CurrentFileSize: prefix; non-numeric text makes
                // Convert.ToInt64 throw.
                _currentFileSize = Convert.ToInt64(notification.Substring(16));
            }
            else
            {
                _messageBuilder.AppendLine(notification);
                ShowInfoButton = true;
                // Raised by hand because ShowInfoButton is an auto-property with no change
                // notification of its own.
                OnPropertyChanged(nameof(ShowInfoButton));
            }
        }

        /// <summary>
        /// Value is the completed fraction of the current file. With a base of 1000, a file size of
        /// 500 and value 0.4, the result is 1000 plus 200, or 1200. It is stored only if it is
        /// larger than the current count.
        /// </summary>
        public void Report(double value)
        {
            if (_currentFileSize != 0)
            {
                long result = Convert.ToInt64(_startCountOfProcess + Math.Floor(_currentFileSize * value));
                if (result > AlreadyTransferredCount)
                    AlreadyTransferredCount = _successCount = result;
            }
        }
    }
}
