/*
 * Adds keyboard shortcuts to the market control by listening to the main window's KeyDown, but
 * only while the control is visible. Ctrl+A runs select-all, and Return runs either the filter
 * search or the market search, depending on which search box has an active selection. Commands run
 * only when the DataContext is a MarketControlViewModel; otherwise the keys are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PackageAssistant.ViewModels.Controls;

namespace PackageAssistant.UI.Controls
{
    /// <summary>
    /// Interaction logic for MarketControl.xaml
    /// </summary>
    public partial class MarketControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="MarketControl"/> class.
        /// </summary>
        public MarketControl()
        {
            InitializeComponent();

            IsVisibleChanged += MarketControl_IsVisibleChanged;
        }

        private void MarketControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow;

            // Becoming visible adds the window handler and becoming hidden removes it, so each
            // show is paired with one removal.
            if (e.NewValue is bool isVisible && isVisible == true)
            {
                mainWindow.KeyDown += Window_KeyDown;
            }
            else
            {
                mainWindow.KeyDown -= Window_KeyDown;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must be exactly Control, so Ctrl+Shift+A does not select all.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                (DataContext as MarketControlViewModel)?.SelectAllMarketCommand.Execute(null);
            }

            // Each search box's Return check stands alone, so Return searches only in the box
            // whose selection is active.
            if (FilterSearcher.IsSelectionActive && e.Key == Key.Return)
            {
                (DataContext as MarketControlViewModel)?.SearchFiltersCommand.Execute(null);
            }

            if (ApkSearcher.IsSelectionActive && e.Key == Key.Return)
			{
                (DataContext as MarketControlViewModel)?.SearchMarketCommand.Execute(null);
            }
        }
        #endregion
    }
}
