/*
 * Extension methods that play a slide, fade or marquee storyboard on any FrameworkElement and
 * return a task that finishes after the given duration. Elements animated in are made visible;
 * elements animated out are hidden once the animation is over.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace PackageAssistant.Animations
{
    public static class FrameworkElementAnimations
    {
        /// <summary>
        /// Slides the element in from the given side by its own width or height and fades it in.
        /// </summary>
        public static async Task SlideAndFadeInAsync(this FrameworkElement element, AnimationSlideInDirection direction, bool firstLoad, float seconds = 0.3f, bool keepMargin = true)
        {
            Storyboard storyboard = new Storyboard();

            switch (direction)
            {
                case AnimationSlideInDirection.Left:
                    StoryboardHelpers.AddSlideFromLeft(storyboard, seconds, element.ActualWidth, 0.9f, keepMargin);
                    break;
                case AnimationSlideInDirection.Right:
                    StoryboardHelpers.AddSlideFromRight(storyboard, seconds, element.ActualWidth, 0.9f, keepMargin);
                    break;
                case AnimationSlideInDirection.Top:
                    StoryboardHelpers.AddSlideFromTop(storyboard, seconds, element.ActualHeight, 0.9f, keepMargin);
                    break;
                case AnimationSlideInDirection.Bottom:
                    StoryboardHelpers.AddSlideFromBottom(storyboard, seconds, element.ActualHeight, 0.9f, keepMargin);
                    break;
            }

            StoryboardHelpers.AddFadeIn(storyboard, seconds);

            storyboard.Begin(element);
            element.Visibility = Visibility.Visible;
            await Task.Delay((int)(seconds * 1000));
        }

        /// <summary>
        /// Slides the element out to the given side by its own width or height, fades it out and
        /// then hides it (it keeps its place in the layout).
        /// </summary>
        public static async Task SlideAndFadeOutAsync(this FrameworkElement element, AnimationSlideInDirection direction, float seconds = 0.3f, bool keepMargin = true)
        {
            Storyboard storyboard = new Storyboard();

            switch (direction)
            {
                case AnimationSlideInDirection.Left:
                    StoryboardHelpers.AddSlideToLeft(storyboard, seconds, element.ActualWidth, 0.9f, keepMargin);
                    break;
                case AnimationSlideInDirection.Right:
                    StoryboardHelpers.AddSlideToRight(storyboard, seconds, element.ActualWidth, 0.9f, keepMargin);
                    break;
                case AnimationSlideInDirection.Top:
                    StoryboardHelpers.AddSlideToTop(storyboard, seconds, element.ActualHeight, 0.9f, keepMargin);
                    break;
                case AnimationSlideInDirection.Bottom:
                    StoryboardHelpers.AddSlideToBottom(storyboard, seconds, element.ActualHeight, 0.9f, keepMargin);
                    break;
            }

            StoryboardHelpers.AddFadeOut(storyboard, seconds);

            storyboard.Begin(element);
            await Task.Delay((int)(seconds * 1000));
            element.Visibility = Visibility.Hidden;
        }

        public static async Task FadeInAsync(this FrameworkElement element, bool firstLoad, float seconds = 0.3f)
        {
            Storyboard storyboard = new Storyboard();

            StoryboardHelpers.AddFadeIn(storyboard, seconds);

            storyboard.Begin(element);
            element.Visibility = Visibility.Visible;
            await Task.Delay((int)(seconds * 1000));
        }

        /// <summary>
        /// Fades the element out and then collapses it.
        /// </summary>
        public static async Task FadeOutAsync(this FrameworkElement element, float seconds = 0.3f)
        {
            Storyboard storyboard = new Storyboard();

            StoryboardHelpers.AddFadeOut(storyboard, seconds);

            storyboard.Begin(element);
            await Task.Delay((int)(seconds * 1000));
            element.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Scrolls the element across its parent, one pass taking the given seconds, until it is
        /// unloaded; with 0 seconds the element is only shown.
        /// </summary>
        public static async Task MarqueeAsync(this FrameworkElement element, float seconds = 3f)
        {
            element.Visibility = Visibility.Visible;

            if (seconds == 0)
            {
                return;
            }

            Storyboard storyboard = new Storyboard();
            double containerWidth = (element.Parent as FrameworkElement)?.ActualWidth ?? element.ActualWidth;

            StoryboardHelpers.AddMarquee(storyboard, seconds, element.ActualWidth, containerWidth);

            storyboard.Begin(element, true);
            element.Unloaded += (s, e) => storyboard.Stop(element);
            await Task.Delay((int)(seconds * 1000));
        }
    }
}
