/*
 * Yes-or-no box that records whether Yes was pressed and can show a don't-ask-again checkbox whose
 * state the caller reads back.
 */
using PackageAssistant.ViewModels.Base;
using System.Windows.Input;
using MVVMBase.Commands;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class YesOrNoControlViewModel : BaseInformationBoxViewModel
    {
        public string Message { get; set; }
        public bool YesButtonWasClicked { get; private set; }
        public bool DontAskAgain { get; set; }
        public bool IsAskAgainCheckboxVisible { get; set; }

        public ICommand YesCommand { get; set; }

        public YesOrNoControlViewModel()
        {
            YesCommand = new MvvmCommand(HandleYesButtonClickedEvent);
        }

        /// <summary>
        /// The flag is set before closing, so a caller that reads it after the window closes sees
        /// true. Closing the window any other way leaves it false.
        /// </summary>
        private void HandleYesButtonClickedEvent(object executeParam)
        {
            YesButtonWasClicked = true;
            Window.Close();
        }
    }
}
