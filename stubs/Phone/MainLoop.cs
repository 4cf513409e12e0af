// Stands in for the phone's UI thread (Android's main Looper): one thread running queued work items, with its
// own SynchronizationContext so awaits in app code come back to it.
using System.Collections.Concurrent;

namespace NorvoTro.Phone;

public sealed class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Work, object State)> queue = new();
    readonly Action<Exception> onError;

    public Thread Thread { get; }

    public MainLoop(Action<Exception> onError)
    {
        this.onError = onError;
        Thread = new Thread(Run) { IsBackground = true, Name = "main loop" };
        Thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == Thread;

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var (work, state) in queue.GetConsumingEnumerable())
        {
            try { work(state); }
            catch (Exception e) { onError(e); } // an unhandled exception on the UI thread (e.g. from async void)
        }
    }

    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

    public void Post(Action action) => queue.Add((_ => action(), null));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsCurrent) { d(state); return; }
        Exception error = null;
        using var done = new ManualResetEventSlim();
        Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
        done.Wait();
        if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
    }

    public override SynchronizationContext CreateCopy() => this;
}
