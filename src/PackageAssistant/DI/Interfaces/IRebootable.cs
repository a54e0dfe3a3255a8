/*
 * Declares a cancellable asynchronous reboot that takes only a token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace PackageAssistant.DI.Interfaces
{
    public interface IRebootable
    {
        Task RebootAsync(CancellationToken cancellationToken);
    }
}
