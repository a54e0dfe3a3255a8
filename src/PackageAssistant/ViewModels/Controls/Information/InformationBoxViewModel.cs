/*
 * Information box with a message and an image of set size. It can also close itself after a delay
 * through InitAutoCloseTimer.
 */
using PackageAssistant.ViewModels.Base;
using System;
using System.Threading.Tasks;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class InformationBoxViewModel : BaseInformationBoxViewModel
    {
        public string Message { get; set; }

        public string ImagePath { get; set; }
        public int ImageHeight { get; set; }
        public int ImageWidth { get; set; }

        /// <summary>
        /// Waits the given span, then executes the close command through RunOnUiThread. If
        /// CloseCommand is null at that moment, nothing happens.
        /// </summary>
        public async Task InitAutoCloseTimer(TimeSpan autoCloseAfter)
        {
            await Task.Delay(autoCloseAfter);
            RunOnUiThread(() => {
                CloseCommand?.Execute(null);
            });
        }
    }
}
