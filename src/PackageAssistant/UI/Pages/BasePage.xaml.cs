/*
 * Gives pages a typed view model, stored in the untyped ViewModelObject of the non-generic
 * BasePage, and makes sure one exists after either constructor runs.
 */
using System.Windows.Controls;
using PackageAssistant.ViewModels;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Base page class with a typed view model
    /// </summary>
    public class BasePage<VM> : BasePage where VM : PackageAssistantBaseViewModel, new()
    {
        #region Properties

        public VM ViewModel
        {
            get
            {
                // The cast throws if ViewModelObject holds an object that is not a VM.
                return (VM)ViewModelObject;
            }
            set
            {
                ViewModelObject = value;
            }
        }

        #endregion Properties

        #region Constructors

        public BasePage()
        {
            ViewModel = new VM();
        }

        /// <summary>
        /// Both a missing argument and an explicit null create a new VM.
        /// </summary>
        public BasePage(VM viewModel = null)
        {
            ViewModel = viewModel ?? new VM();
        }

        #endregion Constructors
    }
}
