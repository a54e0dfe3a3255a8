/*
 * Gives the support dialog a fixed 500 by 700 size and places it next to the main window when its
 * window is assigned. It tries the main window's right side first, then its left side, and
 * otherwise centres over it. ChangeWindowLocation reads MainWindow, so MainWindow must be set
 * before Window; if it is null, the setter throws NullReferenceException.
 */
using System.Windows;
using System.Windows.Forms;
using PackageAssistant.ViewModels.Base;

namespace PackageAssistant.ViewModels.Controls.Dialogs
{
    public class SupportDialogViewModel : BaseDialogViewModel
    {
        public Window MainWindow { get; set; }

        public override Window Window
        {
            get => base.Window;
            set
            {
                base.Window = value;

                Window.SizeToContent = SizeToContent.Manual;
                // Manual startup placement makes the Left and Top values set in
                // ChangeWindowLocation take effect.
                Window.WindowStartupLocation = WindowStartupLocation.Manual;
                Window.Width = 500;
                Window.Height = 700;

                ChangeWindowLocation();
            }
        }

        public void ChangeWindowLocation()
        {
            // When the main window is maximised, centring uses offsets from 0. For example, a 1920
            // by 1040 main window gives Left 960-250=710 and Top 520-350=170.
            if (MainWindow.WindowState == WindowState.Maximized)
            {
                Window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Window.Left = 0 + MainWindow.ActualWidth / 2 - Window.Width / 2;
                Window.Top = 0 + MainWindow.ActualHeight / 2 - Window.Height / 2;
            }
            else
            {
                // Goes on the right only if the dialog fits between the main window's right edge
                // and the primary screen's working area. For example, with a right edge of 1920
                // and a main window at Left 100 and 1200 wide, 1420 >= 1300, so Left is 1300. The
                // primary screen is used even if the main window is on another monitor.
                if (Screen.PrimaryScreen.WorkingArea.Right - Window.Width >= MainWindow.Left + MainWindow.ActualWidth)
                {
                    Window.Left = MainWindow.Left + MainWindow.ActualWidth;
                    Window.Top = MainWindow.Top;
                }
                else if (MainWindow.Left >= Window.Width)
                {
                    // Goes on the left when the main window's Left is at least the dialog width,
                    // for example Left 600 puts the dialog at 100.
                    Window.Left = MainWindow.Left - Window.Width;
                    Window.Top = MainWindow.Top;
                }
                else
                {
                    // Neither side has room, so the dialog is centred over the main window using
                    // its current position.
                    Window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Window.Left = MainWindow.Left + MainWindow.ActualWidth / 2 - Window.Width / 2;
                    Window.Top = MainWindow.Top + MainWindow.ActualHeight / 2 - Window.Height / 2;
                }
            }
        }
    }
}
