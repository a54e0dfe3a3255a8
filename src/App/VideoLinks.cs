/*
 * Picks a tutorial video link for each topic (intro, setup, install, connect, troubleshooting) by
 * matching the current UI culture name from the localization plugin. Each method reads the culture
 * anew on every call, so a language change applies at the next lookup without any cached state.
 */
namespace App
{
    using Plugin.Localization;
    public static class VideoLinks
    {
        public static string GetIntroVideoUrl()
        {
            // The culture is read on each call rather than stored, so every lookup uses whatever
            // culture is active at that moment.
            string cultureName = CrossLocalization.Current.CurrentCulture.Name;
            // This is an exact, case-sensitive match on full names like "ru-RU"; a neutral name
            // such as "ru", or any unlisted culture, takes the default branch.
            switch (cultureName)
            {
                case "uk-UA":
                    return "https://www.youtube.com/watch?v=WPZEgvLajpo";
                case "ru-RU":
                    return "https://www.youtube.com/watch?v=WPZEgvLajpo";
                case "sk-SK":
                    return "https://www.youtube.com/watch?v=WPZEgvLajpo";
                default:
                    return "https://www.youtube.com/watch?v=WPZEgvLajpo";
            }
        }
        /// <summary>
        /// As in the intro lookup, every branch returns the same link, so the result here does not
        /// depend on culture.
        /// </summary>
        public static string GetSetupVideoUrl()
        {
            string cultureName = CrossLocalization.Current.CurrentCulture.Name;
            switch (cultureName)
            {
                case "uk-UA":
                    return "https://www.youtube.com/watch?v=2A7Wvj4u3pw";
                case "ru-RU":
                    return "https://www.youtube.com/watch?v=2A7Wvj4u3pw";
                case "sk-SK":
                    return "https://www.youtube.com/watch?v=2A7Wvj4u3pw";
                default:
                    return "https://www.youtube.com/watch?v=2A7Wvj4u3pw";
            }
        }
        /// <summary>
        /// Every branch returns one link, so each culture, listed or not, gets the same install
        /// video.
        /// </summary>
        public static string GetInstallVideoUrl()
        {
            string cultureName = CrossLocalization.Current.CurrentCulture.Name;
            switch (cultureName)
            {
                case "uk-UA":
                    return "https://www.youtube.com/watch?v=4mhQtkz81Hk";
                case "ru-RU":
                    return "https://www.youtube.com/watch?v=4mhQtkz81Hk";
                case "sk-SK":
                    return "https://www.youtube.com/watch?v=4mhQtkz81Hk";
                default:
                    return "https://www.youtube.com/watch?v=4mhQtkz81Hk";
            }
        }
        /// <summary>
        /// Only sk-SK gets its own link here; uk-UA, ru-RU and any unlisted culture all share the
        /// default one.
        /// </summary>
        public static string GetConnectVideoUrl()
        {
            string cultureName = CrossLocalization.Current.CurrentCulture.Name;
            switch (cultureName)
            {
                case "uk-UA":
                    return "https://www.youtube.com/watch?v=gGakrhkCTIk";
                case "ru-RU":
                    return "https://www.youtube.com/watch?v=gGakrhkCTIk";
                case "sk-SK":
                    return "https://www.youtube.com/watch?v=kfWzzRDUv44";
                default:
                    return "https://www.youtube.com/watch?v=gGakrhkCTIk";
            }
        }
        /// <summary>
        /// Here sk-SK shares the default link, while uk-UA and ru-RU share a different one, so an
        /// unlisted culture gets the sk-SK video.
        /// </summary>
        public static string GetTroubleshootVideoUrl()
        {
            string cultureName = CrossLocalization.Current.CurrentCulture.Name;
            switch (cultureName)
            {
                case "uk-UA":
                    return "https://youtu.be/I13v1SjiOeQ";
                case "ru-RU":
                    return "https://youtu.be/I13v1SjiOeQ";
                case "sk-SK":
                    return "https://youtu.be/knCd7H4qI2s";
                default:
                    return "https://youtu.be/knCd7H4qI2s";
            }
        }
    }
}
