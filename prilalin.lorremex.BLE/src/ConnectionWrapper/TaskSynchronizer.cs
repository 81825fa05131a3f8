/*
 * Runs asynchronous commands one at a time across every instance. Each overload waits on the
 * shared semaphore, awaits the delegate, and releases in finally, so a delegate that throws still
 * frees the slot.
 */
using Microsoft.Extensions.Logging;
using prilalin.lorremex.common;

namespace prilalin.lorremex.BLE.ConnectionWrapper;

public class TaskSynchronizer : ITaskSynchronizer
{
    private readonly ILogger<TaskSynchronizer> _logger;
    /// <summary>
    /// Static with one slot, so it is shared by all instances. A delegate that calls EnqueueCommand
    /// again would wait on itself forever.
    /// </summary>
    private static readonly SemaphoreSlim Lock = new(1, 1);

    public TaskSynchronizer(ILogger<TaskSynchronizer> logger)
    {
        _logger = logger;
    }

    public async Task<T> EnqueueCommand<T>(Func<Task<T>> func, string method = null) where T : class
    {
        // Logged before waiting, so the gap between "locked" and "unlocked" shows queue time.
        _logger.LogDebug(method + " locked");

        await Lock.WaitAsync();
        try
        {
            _logger.LogDebug(method + " unlocked");

            return await func();
        }
        finally
        {
            // Released before the exception from func propagates to the caller.
            Lock.Release();
            _logger.LogDebug(method + " released");
        }
    }

    public async Task EnqueueCommand(Func<Task> func, string method = null)
    {
        _logger.LogDebug(method + " locked");

        await Lock.WaitAsync();
        try
        {
            _logger.LogDebug(method + " unlocked");

            await func();
        }
        finally
        {
            Lock.Release();
            
            _logger.LogDebug(method + " released");
        }
    }
}
