/*
 * Lazily creates one shared Settings instance on the first read of Settings and returns that same
 * instance on every later read.
 */
namespace App
{
    internal sealed class AppSettings
    {
        private static PackageAssistant.Properties.Settings _settings;

        public static PackageAssistant.Properties.Settings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new PackageAssistant.Properties.Settings();
                }
                return _settings;
            }
        }
    }
}
