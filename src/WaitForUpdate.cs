/*
 * Awaiting a WaitForUpdate resumes on Unity's main thread: on the main thread a coroutine waits
 * one frame first, while other threads post the continuation to Unity's synchronization context.
 */
using Numba.Awaiting.Engine;
using System.Collections;

public class WaitForUpdate
{
    public ManualAwaiter GetAwaiter()
    {
        var awaiter = new ManualAwaiter();

        if (ContextHelper.IsMainThread)
        {
            RoutineHelper.Instance.StartCoroutine(WaitOneFrameAndRunContinuationRoutine(awaiter));
        }
        else
        {
            ContextHelper.UnitySynchronizationContext.Post(_ => awaiter.RunContinuation(), null);
        }

        return awaiter;
    }


    private IEnumerator WaitOneFrameAndRunContinuationRoutine(ManualAwaiter awaiter)
    {
        yield return null;
        awaiter.RunContinuation();
    }
}
