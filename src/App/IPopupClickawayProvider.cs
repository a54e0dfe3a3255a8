/*
 * Exposes one read-only ICommand for a view to bind popup click-away handling to.
 */
using System.Windows.Input;

namespace App
{
    public interface IPopupClickawayProvider
    {
        ICommand PopupClickawayCommand { get; }
    }
}
