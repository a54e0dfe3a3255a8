// Stand-in for Plugin.Localization.Abstractions.LanguageInfo: one culture that the loaded texts hold.
namespace Plugin.Localization.Abstractions
{
    public class LanguageInfo
    {
        public LanguageInfo(string name, string nativeName)
        {
            Name = name;
            NativeName = nativeName;
        }

        public string Name { get; }

        public string NativeName { get; }
    }
}
