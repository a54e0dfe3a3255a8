using System;
using System.Diagnostics;

namespace PackageAssistant.ViewModels.Controls
{
    /// <summary>
    /// Measures how long the installation of the current app takes.
    /// </summary>
    public class InstallationTimeCounterViewModel
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public TimeSpan TimerTime => _stopwatch.Elapsed;

        public void Start() => _stopwatch.Restart();
    }
}
