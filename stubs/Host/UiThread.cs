// Stand-in for the phone (not a product part): the phone's UI thread. One thread runs every
// piece of app code in turn, as a phone's main thread does; awaits inside it come back to it.
using System.Collections.Concurrent;

namespace Host;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private int _running;

    public UiThread()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    /// <summary>True while the UI thread runs a piece of work or has work waiting.</summary>
    public bool IsBusy => _queue.Count > 0 || Volatile.Read(ref _running) > 0;

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref _running);
            try { action(); }
            catch (Exception e) { Console.WriteLine($"! {e.GetType().Name}: {e.Message}"); }
            finally { Interlocked.Decrement(ref _running); }
        }
    }

    public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsCurrent) d(state);
        else Run(() => d(state)).GetAwaiter().GetResult();
    }

    /// <summary>Runs the work on the UI thread and completes when it, and what it awaits, is done.</summary>
    public Task Run(Func<Task> work)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _queue.Add(async () =>
        {
            try { await work(); done.SetResult(); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task;
    }

    public Task Run(Action work) => Run(() => { work(); return Task.CompletedTask; });

    // IDispatcher, for MAUI's bindable objects.
    public bool IsDispatchRequired => !IsCurrent;
    public bool Dispatch(Action action) { _queue.Add(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => _queue.Add(action));
        return true;
    }
    public IDispatcherTimer CreateTimer() => new Timer(this);
    public IDispatcher GetForCurrentThread() => this;

    private sealed class Timer(UiThread ui) : IDispatcherTimer
    {
        private System.Threading.Timer _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            _timer = new System.Threading.Timer(_ => ui.Dispatch(() =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
