/*
 * View model for an information window that hosts a single control, with a 250 by 100 minimum size
 * and a 30-unit title bar.
 */
using PackageAssistant.ViewModels.Base;
using System.Windows;
using System.Windows.Controls;

namespace PackageAssistant.ViewModels.Windows
{
    public class InformationWindowViewModel : WindowViewModel
    {
        #region Constructors
        public InformationWindowViewModel(Window window) : base(window)
        {
            WindowMinimumWidth = 250;
            WindowMinimumHeight = 100;

            TitleHeight = 30;
        }
        #endregion

        #region Properties - Public
        public Control? Content { get => GetValue<Control>(); set => SetValue(value); }
        #endregion
    }
}
