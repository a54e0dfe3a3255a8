/*
 * Declares process progress: start with a total, report count, all and success, then complete with
 * a bool.
 */
namespace App
{
    public interface IProgressReporter
    {
        void StartProcess(long allCount);
        void SetStatus(long count, long all, long success);
        void CompleteProcess(bool result);
    }
}
