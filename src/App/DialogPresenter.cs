/*
 * Builds information-box view models for the application's standard notices and hands them to the
 * UI manager taken from ServiceLocator. Texts come from the current localization, mostly through
 * the dynamic Strings wrapper, so each call reads the culture active at that moment. Most methods
 * are async and return the UI manager's show task, letting callers await it. ShowEarnMoneyPrompt
 * instead starts a background task and returns at once. Several methods take an optional title and
 * fall back to the localized error title when it is null or empty.
 */
using PackageAssistant.DI.Interfaces;
using PackageAssistant.DI;
using System;
using System.Threading.Tasks;
using Plugin.Localization;
using PackageAssistant.ViewModels.Controls.Information;
using System.Windows;
using PackageAssistant.ViewModels.Pages;
using System.Windows.Threading;
using Autofac;
using System.Linq;

namespace App
{
    /// <summary>
    /// Holds no fields, and each method builds a fresh view model per call, so no box instance is
    /// shared between calls.
    /// </summary>
    public class DialogPresenter
    {
        #region Чтобы каждый раз не писать

        /// <summary>
        /// Returns a new wrapper around the current localization's dynamic object on every access,
        /// so each lookup uses the culture active at that moment. Because the result is dynamic,
        /// keys such as Strings.Message are resolved at run time, and a misspelled key is not
        /// caught by the compiler.
        /// </summary>
        private static dynamic Strings =>
            new WrapLocalizationDynamicObject(CrossLocalization.Current.Dynamic);

        #endregion // Чтобы каждый раз не писать


        /// <summary>
        /// Shows only the caller's title with the USB debugging picture chosen by the current
        /// culture's name. The box is sized 800 wide by 300 high and sets no message.
        /// </summary>
        public static async Task ShowTitledInfoBox(string title)
        {
            await ServiceLocator.UIManager.ShowInformationBox(
                        new InformationBoxViewModel()
                        {
                            Title = title,

                            ImagePath =
                            AppPaths.GetUsbDebuggingImagePath(CrossLocalization.Current.CurrentCulture.Name),

                            ImageHeight = 300,
                            ImageWidth = 800
                        });
        }

        /// <summary>
        /// The generic message title is paired with a single localized sentence, the same pattern
        /// most notices below follow.
        /// </summary>
        public static async Task ShowTransferItemCheck()
        {
            await ServiceLocator.UIManager.ShowInformationBox(
                        new InformationBoxViewModel()
                        {
                            Title = Strings.Message,

                            Message = Strings
                            .PleaseCheckAtLeastOneTransferItem
                        });
        }
        public static async Task ShowSaveDataDialog()
        {
            await ServiceLocator.UIManager.ShowInformationBox(
                        new InformationBoxViewModel()
                        {
                            Title = Strings.Message,

                            Message = Strings
           .SaveDataDialog
                        });
        }
        /// <summary>
        /// The missing-folder and missing-file notices differ only in their message key.
        /// </summary>
        public static async Task ShowSelectedFolderMissing()
        {
            await ServiceLocator.UIManager.ShowInformationBox(
                        new InformationBoxViewModel()
                        {
                            Title = Strings.Message,

                            Message = Strings
           .SelectedFolderNoLongerExists
                        });
        }
        public static async Task ShowSelectedFileMissing()
        {
            await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
            {
                Title = Strings.Message,
                Message = Strings.SelectedFileNoLongerExists
            });
        }
        public static async Task ShowLoadDataDialog()
        {
            await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
            {
                Title = Strings.Message,
                Message = Strings.LoadDataDialog
            });
        }
        /// <summary>
        /// Uses the text variant of the box, which carries a separate TextTitle above the message,
        /// and caps the window width at 500.
        /// </summary>
        public static async Task ShowPreparationDeviceError()
        {
            await ServiceLocator.UIManager.ShowTextInformationBox(new TextInformationBoxViewModel()
            {
                Title = Strings.Error,
                TextTitle = Strings.PreparationDeviceError,
                Message = Strings.PAHelperInstallationError,
                WindowMaxWidth = 500
            }
            );
        }
        /// <summary>
        /// Same text-box layout as the preparation error, but WindowMaxWidth is left unset here.
        /// </summary>
        public static async Task ShowDevicesNotReady()
        {
            await ServiceLocator.UIManager.ShowTextInformationBox(new TextInformationBoxViewModel()
            {
                Title = Strings.Error,
                TextTitle = Strings.DevicesNotReady,
                Message = Strings.PleaseWaitALittleAndTryAgain
            }
            );
        }
        public static async Task ShowBackupNotFound()
        {
            await ServiceLocator.UIManager.ShowInformationBox(
                          new InformationBoxViewModel()
                          {
                              Title = Strings.Message,

                              Message = Strings
                              .BackupNotFound
                          });
        }
        public static async Task ShowDamagedArchive()
        {
            await ServiceLocator.UIManager.ShowInformationBox(
                          new InformationBoxViewModel()
                          {
                              Title = Strings.Message,

                              Message = Strings
                              .DamagedArchive
                          });
        }
        /// <summary>
        /// A null or empty title falls back to the localized error title. The message is read
        /// straight from CrossLocalization.Current.Dynamic rather than through the Strings wrapper.
        /// </summary>
        public static async Task ShowInterferingProgram(string title = null)
        {
            await ServiceLocator.UIManager
                          .ShowInformationBox(
                          new InformationBoxViewModel()
                          {
                              Title =

                              string.IsNullOrEmpty(title) ?

                                  Strings.Error : title

                              ,
                              Message =
                              CrossLocalization.Current.Dynamic.CloseInterferingProgram
                          });
        }
        public static async Task ShowAdminAccess()
        {
            await ServiceLocator.UIManager.ShowInformationBox(
                        new InformationBoxViewModel()
                        {
                            Title = Strings.Message,

                            Message = Strings
                            .ToAccessThisFunctionalityContactYourAdministrator
                        });
        }
        public static async Task ShowApplicationSelection()
        {
            await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
            {
                Title = Strings.Message,
                Message = Strings.PleaseSelectAtLeastOneApplication
            });
        }
        /// <summary>
        /// Uses the same title fallback: ShowLowMemory("Copy") shows "Copy", while ShowLowMemory()
        /// or ShowLowMemory("") shows the localized error title.
        /// </summary>
        public static async Task ShowLowMemory(string title = null)
        {
            await ServiceLocator.UIManager
                    .ShowInformationBox(
                      new InformationBoxViewModel()
                      {
                          Title =

                              string.IsNullOrEmpty(title) ?

                              Strings.Error : title

                          ,

                          Message =

                          Strings.NotEnoughMemoryOnTheComputer

                      });
        }
        /// <summary>
        /// Показывает окно
        /// с рекламой другого
        /// приложения. Разработчик за
        /// это получает монетки,
        /// как и пользаватель.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="delayMs">
        /// Задержка после события,
        /// после которой будет показано
        /// окно.
        /// </param>
        public static void ShowEarnMoneyPrompt(
            AndroidDevice device,
            int delayMs = 2000
            )
        {
            // Skips the prompt entirely when the accessible rewards add up to zero. For example,
            // values {0, 0} or an empty set sum to 0, and nothing is shown.
            if (ServiceLocator.MarketingManager
                .GetAccessibleRewards()
                .Values.Sum() == 0)
            {
                return;
            }

            // The task is started and discarded without being awaited. The method returns
            // immediately, and the caller cannot observe when the window appears or any exception
            // thrown inside.
            new Task(() =>
            {
                // Blocks a thread-pool thread for the delay. With the default 2000 ms, the window
                // is requested about two seconds after the call.
                Task.Delay(delayMs).Wait();

                // The UI manager is called from this background task's thread, not from the thread
                // that called ShowEarnMoneyPrompt.
                ServiceLocator.UIManager
                  .ShowEarnMoneyInformationWindow(
                  new EarnMoneyViewModel(device));
            }).Start();
        }
        /// <summary>
        /// Uses the same optional-title fallback and caps the width at 500, like the other unlock
        /// notice.
        /// </summary>
        public static async Task ShowWiFiUnlock(string title = null)
        {
            await ServiceLocator.UIManager
                    .ShowInformationBox(
                      new InformationBoxViewModel()
                      {
                          Title =

                              string.IsNullOrEmpty(title) ?

                              Strings.Error : title

                          ,

                          Message =

                          Strings.ForConnectToWiFiUnlockScreen,

                          WindowMaxWidth = 500

                      });
        }
        /// <summary>
        /// With no title given, this also shows the localized error title, because it shares the
        /// fallback expression of the methods above.
        /// </summary>
        public static async Task ShowUnlockSuccess(string title = null)
        {
            await ServiceLocator.UIManager
                    .ShowInformationBox(
                      new InformationBoxViewModel()
                      {
                          Title =

                              string.IsNullOrEmpty(title) ?

                              Strings.Error : title

                          ,

                          Message =

                          Strings.ForSuccessUnlockScreen,

                          WindowMaxWidth = 500

                      });
        }
        /// <summary>
        /// This is the only notice besides the silence warning that uses the warning title instead
        /// of message or error.
        /// </summary>
        public static async Task ShowSalesPointFailure()
        {
            await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
            {
                Title = Strings.Warning,
                Message = Strings.FailedToGetInfoAboutSalesPoint,
                WindowMaxWidth = 500
            });
        }
        /// <summary>
        /// Uses the error title with a 500 width cap.
        /// </summary>
        public static async Task ShowInactiveUser()
        {
            await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
            {
                Title = Strings.Error,
                Message = Strings.TheUserIsNotActive,
                WindowMaxWidth = 500
            });
        }
        public static async Task ShowSilenceStart(int minutes)
        {
            InformationBoxViewModel box;

            // minutes is inserted into the localized format string, so with minutes = 5 the text
            // carries the number 5.
            box = new InformationBoxViewModel()
            {
                Title = Strings.Warning,
                Message =
                      string.Format(Strings.SilenceMinWillStartSoon, minutes),
                WindowMaxWidth = 500
            };

            // The box closes itself after the same number of minutes it announces. For example,
            // minutes = 5 gives a five-minute timer.
            box.InitAutoCloseTimer(
                TimeSpan.FromMinutes(minutes));

            // The timer is set up before the box is handed over. Placing it after this await would
            // postpone it until the show task completes.
            await ServiceLocator.UIManager
                .ShowInformationBox(box);
        }
    }
}
