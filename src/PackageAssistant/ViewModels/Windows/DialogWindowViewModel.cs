/*
 * View model for a dialog window that hosts any control as its content, with a 500 by 400 minimum
 * size and a 30-unit title bar.
 */
using PackageAssistant.ViewModels.Base;
using System.Windows;
using System.Windows.Controls;

namespace PackageAssistant.ViewModels.Windows
{
    public class DialogWindowViewModel : WindowViewModel
    {
        #region Constructors
        public DialogWindowViewModel(Window window) : base(window)
        {
            WindowMinimumWidth = 500;
            WindowMinimumHeight = 400;

            TitleHeight = 30;
        }
        #endregion

        #region Properties - Public
        public Control? Content { get => GetValue<Control>(); set => SetValue(value); }
        #endregion
    }
}
