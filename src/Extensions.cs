/*
 * Makes Unity yield instructions, custom yield instructions, enumerators and AssetBundleRequest
 * awaitable by returning ManualAwaiter objects from ExtensionsHelper, and turns Tasks into
 * coroutines. AsEnumerator checks IsCompleted once per frame, and AsCoroutine runs that loop on
 * the RoutineHelper instance.
 */
using Numba.Awaiting.Engine;
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using YieldInstr = UnityEngine.YieldInstruction;
using CustomYieldInstr = UnityEngine.CustomYieldInstruction;

public static class Extensions
{
    public static ManualAwaiter GetAwaiter(this YieldInstr instruction)
    {
        return ExtensionsHelper.GetAwaiterForInstuction(instruction);
    }

    public static ManualAwaiter GetAwaiter(this CustomYieldInstr instruction)
    {
        return ExtensionsHelper.GetAwaiterForInstuction(instruction);
    }

    public static ManualAwaiter GetAwaiter(this IEnumerator enumerator)
    {
        return ExtensionsHelper.GetAwaiterForEnumerator(enumerator);
    }

    public static ManualAwaiter<AssetBundleRequest> GetAwaiter(this AssetBundleRequest request)
    {        
        return ExtensionsHelper.GetAwaiterWithResultForInstuction(request);
    }


    /// <summary>
    /// Awaiting inside async void makes a faulted task's exception be rethrown on the caller's
    /// synchronization context.
    /// </summary>
    public static async void CatchErrors(this Task task)
    {
        await task;
    }

    public static IEnumerator AsEnumerator(this Task task)
    {
        // Finishes on completion of any kind, including faults or cancellation, without rethrowing
        // the task's exception.
        while (!task.IsCompleted)
        {
            yield return null;
        }
    }

    public static Coroutine AsCoroutine(this Task task)
    {
        return RoutineHelper.Instance.StartCoroutine(task.AsEnumerator());
    }
}
