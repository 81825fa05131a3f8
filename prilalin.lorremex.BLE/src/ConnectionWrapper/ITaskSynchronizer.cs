/*
 * Declares a contract for queuing asynchronous commands, optionally labelled by method name.
 */
namespace prilalin.lorremex.BLE.ConnectionWrapper
{
    public interface ITaskSynchronizer
    {
        Task EnqueueCommand(Func<Task> func, string? method = null);

        Task<T> EnqueueCommand<T>(Func<Task<T>> func, string? method = null) where T : class;
    }
}
