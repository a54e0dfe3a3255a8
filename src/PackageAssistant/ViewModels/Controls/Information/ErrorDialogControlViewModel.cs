/*
 * Error dialog with an optional help image, link and bottom message. Each section's visibility
 * follows from whether its text is non-empty. Continue records the click and closes the window, so
 * callers can read ContinueButtonWasClicked afterwards to tell it apart from other ways of
 * closing.
 */
using System.Diagnostics;
using System.Windows.Input;
using MVVMBase.Commands;
using PackageAssistant.ViewModels.Base;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class ErrorDialogControlViewModel : BaseInformationBoxViewModel
    {
        public ErrorDialogControlViewModel()
        {
            ContinueCommand = new MvvmCommand(HandleContinueButtonClickedEvent);
            HyperLinkTapHendlerCommand = new MvvmCommand(HyperLinkTapHendler);
        }

        public string MainMessage { get; set; }
        public bool IsVisibleContinueOrCancelButtons { get; set; } = true;
        public int ImageHeight { get; set; }
        public int ImageWidth { get; set; }

        public string HelpImagePath { get; set; }
        public bool HelpImageIsVisible => !string.IsNullOrEmpty(HelpImagePath);

        public string HyperLinkUrl { get; set; }

        public bool IsUrlVisible => !string.IsNullOrEmpty(HyperLinkUrl);

        public string BottomMessage { get; set; }
        public bool BottomMessageIsVisible => !string.IsNullOrEmpty(BottomMessage);

        public ICommand ContinueCommand { get; }

        public ICommand HyperLinkTapHendlerCommand { get; }

        /// <summary>
        /// Stays false if the window is closed any way other than Continue.
        /// </summary>
        public bool ContinueButtonWasClicked { get; private set; } = false;

        public void HandleContinueButtonClickedEvent(object executeParam)
        {
            ContinueButtonWasClicked = true;

            Window.Close();
        }

        public void HyperLinkTapHendler(object executeParam)
        {
            // UseShellExecute lets the shell open the URL with its default handler, which .NET
            // Core requires for URLs.
            Process.Start(new ProcessStartInfo(HyperLinkUrl) { UseShellExecute = true });
        }
    }
}
