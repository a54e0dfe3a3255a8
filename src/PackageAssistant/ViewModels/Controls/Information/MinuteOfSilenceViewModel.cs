/*
 * Counts down one minute on a thread-pool timer. Each tick subtracts one second, and once the
 * remaining time drops below zero the box closes through the UI thread.
 */
using PackageAssistant.ViewModels.Base;
using System;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class MinuteOfSilenceViewModel : BaseInformationBoxViewModel
    {
        public MinuteOfSilenceViewModel()
        {
            TimeRemaining = TimeSpan.FromMinutes(1);

            // A due time of zero makes the first tick immediate. The time goes 60 to 59 at once
            // and reaches -1 s on the 61st tick, about 60 seconds in, which triggers the close.
            _timer = new System.Threading.Timer(state => TimerTick(), null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }
        public TimeSpan TimeRemaining
        {
            get => GetValue<TimeSpan>();

            set { SetValue(value); }
        }

        private System.Threading.Timer _timer;

        private void TimerTick()
        {
            TimeRemaining -= TimeSpan.FromSeconds(1);

            if (TimeRemaining < TimeSpan.Zero)
            {
                RunOnUiThread(() =>
                {
                    CloseCommand.Execute(null);
                });
            }
        }

        public override void Dispose()
        {
            // The timer is disposed before the base disposal so that no tick runs on a disposed
            // view model.
            _timer?.Dispose();
            _timer = null;

            base.Dispose();
        }
    }
}
