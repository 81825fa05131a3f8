/*
 * Runs work on the main thread, either awaitably for async delegates or for plain actions.
 */
namespace prilalin.lorremex.common.Interfaces;

public interface IMainThread
{
    Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask);
    Task InvokeOnMainThreadAsync(Func<Task> funcTask);
    void InvokeOnMainThread(Action action);
}
