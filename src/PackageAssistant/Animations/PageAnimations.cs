/*
 * Extension methods that play a slide-and-fade storyboard on a WPF Page and return a task that
 * finishes after the given duration. Each builds a fresh Storyboard through StoryboardHelpers,
 * sized by the page's WindowWidth.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PackageAssistant.Animations
{
    public static class PageAnimations
    {
        /// <summary>
        /// Анимация, которая выдвигает страницу справа и затеняет ее.
        /// </summary>
        /// <param name="page">Страница, которую нужно анимировать.</param>
        /// <param name="seconds">сколько времени длится анимация</param>
        public async static Task SlideAndFadeInFromRightAsync(this Page page, float seconds)
        {
            Storyboard storyboard = new Storyboard();

            StoryboardHelpers.AddSlideFromRight(storyboard, seconds, page.WindowWidth, 0.9f, true);
            StoryboardHelpers.AddFadeIn(storyboard, seconds);

            // Begin returns at once, so the page is made visible and the method then waits out the
            // duration itself; for example, 0.5 s waits 500 ms.
            storyboard.Begin(page);
            page.Visibility = Visibility.Visible;
            await Task.Delay((int)(seconds * 1000));
        }

        /// <summary>
        /// Анимация, которая задвигает страницу влево и затеняет ее.
        /// </summary>
        /// <param name="page">Страница, которую нужно анимировать.</param>
        /// <param name="seconds">сколько времени длится анимация</param>
        public async static Task SlideAndFadeOutToLeftAsync(this Page page, float seconds)
        {
            Storyboard storyboard = new Storyboard();

            StoryboardHelpers.AddSlideToLeft(storyboard, seconds, page.WindowWidth, 0.9f, true);
            StoryboardHelpers.AddFadeOut(storyboard, seconds);

            storyboard.Begin(page);
            // The page is left visible after sliding out, and hiding it is up to the caller.
            page.Visibility = Visibility.Visible;
            await Task.Delay((int)(seconds * 1000));
        }

        /// <summary>
        /// Анимация, которая задвигает страницу вправо и затеняет ее.
        /// </summary>
        /// <param name="page">Страница, которую нужно анимировать.</param>
        /// <param name="seconds">сколько времени длится анимация</param>
        public async static Task SlideAndFadeOutToRightAsync(this Page page, float seconds)
        {
            Storyboard storyboard = new Storyboard();

            StoryboardHelpers.AddSlideToRight(storyboard, seconds, page.WindowWidth, 0.9f, true);
            StoryboardHelpers.AddFadeOut(storyboard, seconds);

            storyboard.Begin(page);
            page.Visibility = Visibility.Visible;
            await Task.Delay((int)(seconds * 1000));
        }
    }
}
