using System;
using System.Runtime.CompilerServices;
using System.Threading;

public class WaitForBackgroundThread
{
    public Awaiter GetAwaiter()
    {
        return new Awaiter();
    }

    /// <summary>
    /// Never complete at the check, so the continuation always goes to a thread-pool thread.
    /// </summary>
    public struct Awaiter : INotifyCompletion
    {
        public bool IsCompleted => false;

        public void OnCompleted(Action continuation) => ThreadPool.QueueUserWorkItem(_ => continuation());

        public void GetResult() { }
    }
}
