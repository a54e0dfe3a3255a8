using PackageAssistant.DI.Interfaces;

namespace App
{
    public class TaskRunner : ITaskManager
    {
    }
}
