/*
 * Password recovery page bound to a RecoverPasswordViewModel. Unlike the device pages, it keeps
 * the base page's unload animation.
 */
using PackageAssistant.Animations;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for RecoverPasswordPage.xaml
    /// </summary>
    public partial class RecoverPasswordPage : BasePage<RecoverPasswordViewModel>
    {
        #region Constructors

        public RecoverPasswordPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing null makes the base page create a new view model.
        /// </summary>
        public RecoverPasswordPage(RecoverPasswordViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
