/*
 * Dialog titled with the geo-activity caption. When its window is assigned, content sizing is
 * turned off and the window is fixed at 1100 by 650.
 */
using System.Windows;
using PackageAssistant.ViewModels.Base;

namespace PackageAssistant.ViewModels.Controls.Dialogs
{
    public class GeoActivityStatsViewModel : BaseDialogViewModel
    {
        public GeoActivityStatsViewModel()
        {
            Title = Localization.GeoActivity;
        }
        public Window MainWindow { get; set; }
        public override Window Window
        {
            get => base.Window;
            set
            {
                // Set the base first so the following lines size the window just assigned.
                base.Window = value;
                Window.SizeToContent = SizeToContent.Manual;
                Window.Width = 1100;
                Window.Height = 650;
            }
        }
    }
}
