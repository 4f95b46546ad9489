// Stands in for the phone: a device and a renderer, not rebuilt. This is its main thread: one queue
// of work, served in the order it falls due on the thread that runs the loop. The app reaches it
// through IDispatcher, the SynchronizationContext its awaits come back on, MainThread and the
// animation ticker.
using System.Diagnostics;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;

namespace PhoneHost;

sealed class MainLoop
{
    const long ShortQuiet = 300, LongQuiet = 1500;

    readonly object gate = new();
    readonly List<(long Due, int App, Action Work)> queue = new();
    readonly Stopwatch clock = Stopwatch.StartNew();
    readonly AutoResetEvent posted = new(false);
    int asyncVoids;

    /// <summary>The thread the loop runs on: the phone's main thread.</summary>
    public Thread Thread { get; set; } = Thread.CurrentThread;

    public bool IsMainThread => Thread.CurrentThread == Thread;

    /// <summary>Counts the apps run on this loop; work an app that has ended posts is dropped.</summary>
    public int App { get; private set; }

    /// <summary>Called with an exception that escaped a piece of work.</summary>
    public Action<Exception>? Crashed { get; set; }

    long Now => clock.ElapsedMilliseconds;

    public void Post(Action work, TimeSpan delay = default, int? app = null)
    {
        lock (gate)
        {
            var due = Now + (long)Math.Max(0, delay.TotalMilliseconds);
            var index = queue.FindIndex(query => query.Due > due);
            queue.Insert(index < 0 ? queue.Count : index, (due, app ?? App, work));
        }
        posted.Set();
    }

    /// <summary>The app ends: its queued work and its running async void methods are dropped.</summary>
    public void Clear()
    {
        lock (gate)
        {
            queue.Clear();
            App++;
        }
        asyncVoids = 0;
    }

    public void AsyncVoidStarted() => Interlocked.Increment(ref asyncVoids);

    public void AsyncVoidEnded() => Interlocked.Decrement(ref asyncVoids);

    /// <summary>Runs the first piece of work that is due; false when none is.</summary>
    public bool RunOne()
    {
        (long Due, int App, Action Work) item;
        lock (gate)
        {
            if (queue.Count == 0 || queue[0].Due > Now)
                return false;
            item = queue[0];
            queue.RemoveAt(0);
        }
        if (item.App != App)
            return true;
        try
        {
            item.Work();
        }
        catch (Exception e)
        {
            Crashed?.Invoke(e);
        }
        return true;
    }

    /// <summary>Waits up to the time given, or until work is posted or falls due.</summary>
    public void Wait(long milliseconds)
    {
        long? due;
        lock (gate)
            due = queue.Count > 0 ? queue[0].Due - Now : null;
        posted.WaitOne((int)Math.Clamp(Math.Min(milliseconds, due ?? long.MaxValue), 1, 100));
    }

    /// <summary>
    /// Runs the work until the app is quiet: nothing ran for 300 ms, or for 1.5 s while an async
    /// void method is still running (one awaiting a Task.Delay or a Task.Run) or work falls due
    /// within that time; never longer than the cap. waitingForUser says an async void method
    /// awaits the user (an open popup), which does not keep the app busy.
    /// </summary>
    public void RunUntilQuiet(Func<bool> waitingForUser, long cap = 5000)
    {
        long start = Now, lastRun = Now;
        while (Now - start < cap)
        {
            if (RunOne())
            {
                lastRun = Now;
                continue;
            }
            long? due;
            lock (gate)
                due = queue.Count > 0 ? queue[0].Due - Now : null;
            var busy = asyncVoids > 0 && !waitingForUser() || due <= LongQuiet;
            var quiet = busy ? LongQuiet : ShortQuiet;
            if (Now - lastRun >= quiet)
                return;
            Wait(quiet - (Now - lastRun));
        }
    }
}

/// <summary>Awaits in the app come back to the main loop; async void methods are counted.</summary>
sealed class LoopContext(MainLoop loop) : SynchronizationContext
{
    readonly int app = loop.App;

    public override void Post(SendOrPostCallback d, object? state) => loop.Post(() => d(state), default, app);

    public override void OperationStarted()
    {
        if (app == loop.App)
            loop.AsyncVoidStarted();
    }

    public override void OperationCompleted()
    {
        if (app == loop.App)
            loop.AsyncVoidEnded();
    }

    public override SynchronizationContext CreateCopy() => this;
}

/// <summary>The dispatcher of the main thread; other threads have none, as on a phone.</summary>
sealed class LoopDispatcher(MainLoop loop) : IDispatcher, IDispatcherProvider
{
    readonly int app = loop.App;

    public bool IsDispatchRequired => !loop.IsMainThread;

    public bool Dispatch(Action action)
    {
        loop.Post(action, default, app);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        loop.Post(action, delay, app);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(loop);

    public IDispatcher? GetForCurrentThread() => loop.IsMainThread ? this : null;
}

/// <summary>A dispatcher timer whose ticks the main loop serves; also the animation ticker.</summary>
sealed class LoopTimer(MainLoop loop) : IDispatcherTimer, ITicker
{
    readonly int app = loop.App;
    int run;

    public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(1000.0 / 60);

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning { get; private set; }

    public event EventHandler? Tick;

    public Action? Fire { get; set; }

    public int MaxFps
    {
        get => (int)(1000 / Interval.TotalMilliseconds);
        set => Interval = TimeSpan.FromMilliseconds(1000.0 / value);
    }

    public bool SystemEnabled => true;

    public void Start()
    {
        if (IsRunning)
            return;
        IsRunning = true;
        Schedule(++run);
    }

    public void Stop()
    {
        IsRunning = false;
        run++;
    }

    void Schedule(int current) => loop.Post(() =>
    {
        if (current != run)
            return;
        if (IsRepeating)
            Schedule(current);
        else
            IsRunning = false;
        Tick?.Invoke(this, EventArgs.Empty);
        Fire?.Invoke();
    }, Interval, app);
}
