/*
 * Dialog that lists the rewards reported by the marketing manager. Its command sends the device to
 * the marketing offers and then closes the dialog.
 */
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Pages;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class EarnMoneyViewModel : BaseInformationBoxViewModel
    {
        private readonly AndroidDevice _currentDevice;
        /// <summary>
        /// This constructor leaves the device and EarnMoneyCommand null.
        /// </summary>
        public EarnMoneyViewModel()
        {
        }

        public EarnMoneyViewModel(AndroidDevice currentDevice)
        {
            _currentDevice = currentDevice;
            EarnMoneyCommand = new MvvmCommand(EarnMoney);
        }

        public ICommand EarnMoneyCommand { get; set; }
        /// <summary>
        /// The rewards are queried again on every read.
        /// </summary>
        public Dictionary<string, double> AccessibleRewards => ServiceLocator.MarketingManager.GetAccessibleRewards();
        private void EarnMoney(object execParam)
        {
            _currentDevice.GoToMarketingOffers();

            CloseCommand.Execute(execParam);
        }
    }
}
