namespace PackageAssistant.DI.Interfaces
{
    /// <summary>Registered in the container and exposed by ServiceLocator.TaskManager; nothing reads it.</summary>
    public interface ITaskManager
    {
    }
}
