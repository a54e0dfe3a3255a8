/*
 * Adds margin slides, fades and a marquee to a Storyboard. A slide moves the element by offset
 * through its Margin; keepMargin moves the opposite side of the margin with it, so the element
 * keeps its size while it slides.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace PackageAssistant.Animations
{
    public static class StoryboardHelpers
    {
        public static void AddSlideFromRight(Storyboard storyboard, float seconds, double offset, float decelerationRatio = 0.9f, bool keepMargin = true)
            => AddMargin(storyboard, seconds, new Thickness(keepMargin ? offset : 0, 0, -offset, 0), new Thickness(0), decelerationRatio);

        public static void AddSlideFromLeft(Storyboard storyboard, float seconds, double offset, float decelerationRatio = 0.9f, bool keepMargin = true)
            => AddMargin(storyboard, seconds, new Thickness(-offset, 0, keepMargin ? offset : 0, 0), new Thickness(0), decelerationRatio);

        public static void AddSlideFromTop(Storyboard storyboard, float seconds, double offset, float decelerationRatio = 0.9f, bool keepMargin = true)
            => AddMargin(storyboard, seconds, new Thickness(0, -offset, 0, keepMargin ? offset : 0), new Thickness(0), decelerationRatio);

        public static void AddSlideFromBottom(Storyboard storyboard, float seconds, double offset, float decelerationRatio = 0.9f, bool keepMargin = true)
            => AddMargin(storyboard, seconds, new Thickness(0, keepMargin ? offset : 0, 0, -offset), new Thickness(0), decelerationRatio);

        public static void AddSlideToRight(Storyboard storyboard, float seconds, double offset, float decelerationRatio = 0.9f, bool keepMargin = true)
            => AddMargin(storyboard, seconds, new Thickness(0), new Thickness(keepMargin ? offset : 0, 0, -offset, 0), decelerationRatio);

        public static void AddSlideToLeft(Storyboard storyboard, float seconds, double offset, float decelerationRatio = 0.9f, bool keepMargin = true)
            => AddMargin(storyboard, seconds, new Thickness(0), new Thickness(-offset, 0, keepMargin ? offset : 0, 0), decelerationRatio);

        public static void AddSlideToTop(Storyboard storyboard, float seconds, double offset, float decelerationRatio = 0.9f, bool keepMargin = true)
            => AddMargin(storyboard, seconds, new Thickness(0), new Thickness(0, -offset, 0, keepMargin ? offset : 0), decelerationRatio);

        public static void AddSlideToBottom(Storyboard storyboard, float seconds, double offset, float decelerationRatio = 0.9f, bool keepMargin = true)
            => AddMargin(storyboard, seconds, new Thickness(0), new Thickness(0, keepMargin ? offset : 0, 0, -offset), decelerationRatio);

        public static void AddFadeIn(Storyboard storyboard, float seconds)
            => AddOpacity(storyboard, seconds, 0, 1);

        public static void AddFadeOut(Storyboard storyboard, float seconds)
            => AddOpacity(storyboard, seconds, 1, 0);

        /// <summary>
        /// Moves the element from the right edge of its container until it has left at the left
        /// edge, again and again.
        /// </summary>
        public static void AddMarquee(Storyboard storyboard, float seconds, double contentWidth, double containerWidth)
        {
            var animation = new ThicknessAnimation
            {
                Duration = new Duration(TimeSpan.FromSeconds(seconds)),
                From = new Thickness(containerWidth, 0, -containerWidth, 0),
                To = new Thickness(-contentWidth, 0, contentWidth, 0),
                RepeatBehavior = RepeatBehavior.Forever
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath(nameof(FrameworkElement.Margin)));
            storyboard.Children.Add(animation);
        }

        private static void AddMargin(Storyboard storyboard, float seconds, Thickness from, Thickness to, float decelerationRatio)
        {
            var animation = new ThicknessAnimation
            {
                Duration = new Duration(TimeSpan.FromSeconds(seconds)),
                From = from,
                To = to,
                DecelerationRatio = decelerationRatio
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath(nameof(FrameworkElement.Margin)));
            storyboard.Children.Add(animation);
        }

        private static void AddOpacity(Storyboard storyboard, float seconds, double from, double to)
        {
            var animation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromSeconds(seconds)),
                From = from,
                To = to
            };

            Storyboard.SetTargetProperty(animation, new PropertyPath(nameof(UIElement.Opacity)));
            storyboard.Children.Add(animation);
        }
    }
}
