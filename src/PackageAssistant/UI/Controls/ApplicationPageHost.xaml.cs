using System.Windows;
using System.Windows.Controls;
using App;
using PackageAssistant.Data.Enums;
using PackageAssistant.UI.Pages;
using PackageAssistant.ViewModels;

namespace PackageAssistant.UI.Controls
{
    /// <summary>
    /// Interaction logic for ApplicationPageHost.xaml
    /// </summary>
    public partial class ApplicationPageHost : UserControl
    {
        #region Dependency Property Bindings

        /// <summary>
        /// Identified the <see cref="CurrentPage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register(nameof(CurrentPage), typeof(ApplicationPage), typeof(ApplicationPageHost),
                new UIPropertyMetadata(ApplicationPage.Login, null, CurrentPagePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="CurrentPageViewModel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentPageViewModelProperty =
            DependencyProperty.Register(nameof(CurrentPageViewModel), typeof(PackageAssistantBaseViewModel), typeof(ApplicationPageHost),
                new UIPropertyMetadata());

        #endregion

        #region Dependency Property Definitions

        /// <summary>
        /// Gets or sets the current page to be shown within this user control.
        /// </summary>
        public ApplicationPage CurrentPage
        {
            get { return (ApplicationPage)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the view model for the current page.
        /// </summary>
        public PackageAssistantBaseViewModel CurrentPageViewModel
        {
            get { return (PackageAssistantBaseViewModel)GetValue(CurrentPageViewModelProperty); }
            set { SetValue(CurrentPageViewModelProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="ApplicationPageHost"/> class.
        /// </summary>
        public ApplicationPageHost()
        {
            InitializeComponent();
        }

        #endregion

        #region Dependency Property Callback Events

        /// <summary>
        /// Raised when the <see cref="CurrentPage"/> property has changed.
        /// </summary>
        private static object CurrentPagePropertyChanged(DependencyObject d, object value)
        {
            var viewModelObject = d.GetValue(CurrentPageViewModelProperty);

            var currentPage = (ApplicationPage)value;
            var newPageFrame = ((ApplicationPageHost)d).NewPage;
            var oldPageFrame = ((ApplicationPageHost)d).OldPage;

            // Occasionally we need to update VM but keep the current pages content.
            if (newPageFrame.Content is BasePage currentPageContent && PageExtensions.GetApplicationPage(currentPageContent) == currentPage)
            {
                currentPageContent.ViewModelObject = viewModelObject;
                return value;
            }

            // Transfer the current New Page frame to the Old Frame
            var oldPageContent = newPageFrame.Content;
            newPageFrame.Content = null;
            oldPageFrame.Content = oldPageContent;

            // If the Old Page has content we need to animate it out smoothly
            if (oldPageContent is BasePage oldPage)
            {
                oldPage.ShouldAnimateOut = true;

                // Dispose of the View Model after a short delay
                System.Threading.Tasks.Task.Delay((int)(oldPage.SlideSeconds * 1000)).ContinueWith(t =>
                {
                    Application.Current.Dispatcher.Invoke(() => oldPageFrame.Content = null);

                    if (oldPage.ViewModelObject is PackageAssistantBaseViewModel oldViewModel)
                    {
                        oldViewModel.Dispose();
                    }
                });
            }

            // Update the New Page with the new content
            newPageFrame.Content = PageExtensions.CreatePage(currentPage, viewModelObject);

            return value;
        }
        #endregion
    }
}
