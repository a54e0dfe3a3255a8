/*
 * Base of every page: keeps the page's view model as its DataContext and plays the page's load
 * animation when it is loaded, or its unload animation once ShouldAnimateOut is set (a page host
 * sets it before it moves the old page into its second frame, which loads the page again).
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PackageAssistant.Animations;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Base page class with an untyped view model
    /// </summary>
    public class BasePage : Page
    {
        #region Properties

        private object mViewModel;

        public PageAnimation PageLoadAnimation { get; set; } = PageAnimation.SlideAndFadeInFromRight;

        public PageAnimation PageUnloadAnimation { get; set; } = PageAnimation.SlideAndFadeOutToLeft;

        public float SlideSeconds { get; set; } = 0.4f;

        public bool ShouldAnimateOut { get; set; }

        public object ViewModelObject
        {
            get
            {
                return mViewModel;
            }
            set
            {
                mViewModel = value;
                DataContext = mViewModel;
            }
        }

        #endregion Properties

        #region Constructors

        public BasePage()
        {
            // Hidden until the load animation shows it
            if (PageLoadAnimation != PageAnimation.None)
            {
                Visibility = Visibility.Collapsed;
            }

            Loaded += BasePage_LoadedAsync;
        }

        #endregion Constructors

        #region Methods

        private async void BasePage_LoadedAsync(object sender, RoutedEventArgs e)
        {
            if (ShouldAnimateOut)
            {
                await AnimateOutAsync();
            }
            else
            {
                await AnimateInAsync();
            }
        }

        public async Task AnimateInAsync()
        {
            switch (PageLoadAnimation)
            {
                case PageAnimation.SlideAndFadeInFromRight:
                    await this.SlideAndFadeInFromRightAsync(SlideSeconds);
                    break;

                default:
                    Visibility = Visibility.Visible;
                    break;
            }
        }

        public async Task AnimateOutAsync()
        {
            switch (PageUnloadAnimation)
            {
                case PageAnimation.SlideAndFadeOutToLeft:
                    await this.SlideAndFadeOutToLeftAsync(SlideSeconds);
                    break;

                case PageAnimation.SlideAndFadeOutToRight:
                    await this.SlideAndFadeOutToRightAsync(SlideSeconds);
                    break;
            }
        }

        #endregion Methods
    }
}
