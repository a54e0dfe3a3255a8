using System.Windows;
using System.Windows.Controls;
using App;
using PackageAssistant.Data.Enums;
using PackageAssistant.UI.Pages;
using PackageAssistant.ViewModels;

namespace PackageAssistant.UI.Controls 
{
    /// <summary>
    /// Interaction logic for DevicePageHost.xaml
    /// </summary>
    public partial class DevicePageHost : UserControl
    {
        #region Dependency Property Bindings

        /// <summary>
        /// Identified the <see cref="CurrentPage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register(nameof(CurrentPage), typeof(DevicePageType), typeof(DevicePageHost),
                new UIPropertyMetadata(DevicePageType.Information, null, CurrentPagePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="CurrentPageViewModel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentPageViewModelProperty =
            DependencyProperty.Register(nameof(CurrentPageViewModel), typeof(PackageAssistantBaseViewModel), typeof(DevicePageHost),
                new UIPropertyMetadata());

        #endregion

        #region Dependency Property Definitions

        /// <summary>
        /// Gets or sets the current page to be shown within this user control.
        /// </summary>
        public DevicePageType CurrentPage
        {
            get { return (DevicePageType)GetValue(CurrentPageProperty); }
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
        /// Instantiates a new instance of the <see cref="DevicePageHost"/> class.
        /// </summary>
        public DevicePageHost()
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

            var currentPage = (DevicePageType)value;
            var newPageFrame = ((DevicePageHost)d).NewPage;
            var oldPageFrame = ((DevicePageHost)d).OldPage;

            // Occasionally we need to update VM but keep the current pages content.
            if (newPageFrame.Content is BasePage currentPageContent && DevicePageExtensions.ToPageType(currentPageContent) == currentPage)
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

                // Clear the old frame after a short delay
                System.Threading.Tasks.Task.Delay((int)(oldPage.SlideSeconds * 1000)).ContinueWith(t =>
                {
                    Application.Current.Dispatcher.Invoke(() => oldPageFrame.Content = null);
                });
            }

            // Update the New Page with the new content
            newPageFrame.Content = DevicePageExtensions.ToPage(currentPage, viewModelObject);

            return value;
        }
        #endregion
    }
}
