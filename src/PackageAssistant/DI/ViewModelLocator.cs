/*
 * Gives XAML an object whose ApplicationViewModel property resolves the view model from the shared
 * container on every read. DISetup registers ApplicationViewModel as a single instance, so once
 * ServiceLocator.Container is set, every read returns the same object.
 */
using Autofac;
using PackageAssistant.ViewModels;

namespace PackageAssistant.DI
{
    public class ViewModelLocator
    {
        private static ViewModelLocator _viewModelLocator;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static ViewModelLocator Instance => _viewModelLocator ?? new ViewModelLocator();

        /// <summary>
        /// Gets the main view model.
        /// </summary>
        /// <value>
        /// The main view model.
        /// </value>
        public ApplicationViewModel ApplicationViewModel => ServiceLocator.Container.Resolve<ApplicationViewModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelLocator"></see> class.
        /// </summary>
        public ViewModelLocator()
        {
        }
    }
}
