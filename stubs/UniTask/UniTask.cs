// Stand-in for Cysharp's UniTask: UniTask and UniTaskVoid as async return types over Task,
// UniTask.WaitUntil checked once a frame at a player-loop timing, UniTask.Delay in game time, and
// Forget, which logs a fault instead of losing it.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// LastUpdate is the same value as PostLateUpdate here, so WaitUntil treats it as a late
    /// timing; in UniTask it is a value of its own that ends the Update phase, before
    /// PreLateUpdate.
    /// </summary>
    public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate, LastUpdate = PostLateUpdate }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Task task;
        internal UniTask(Task task) { this.task = task; }

        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        /// <summary>Completes in the first frame, at that point of the loop, where the predicate is true.</summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            var tcs = new TaskCompletionSource<bool>();
            Player.AddUpdateHook(() =>
            {
                bool done;
                try { done = predicate(); }
                catch (Exception e) { tcs.TrySetException(e); return true; }
                if (done) tcs.TrySetResult(true);
                return done;
            }, timing >= PlayerLoopTiming.PreLateUpdate);
            return new UniTask(tcs.Task);
        }

        /// <summary>Completes once game time has moved on by the given milliseconds.</summary>
        public static UniTask Delay(int millisecondsDelay)
        {
            var tcs = new TaskCompletionSource<bool>();
            Player.Schedule(Time.timeAsDouble + millisecondsDelay / 1000.0, () => tcs.TrySetResult(true));
            return new UniTask(tcs.Task);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        internal readonly Task task;
        internal UniTaskVoid(Task task) { this.task = task; }
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => Observe(task.task);
        public static void Forget(this UniTaskVoid task) => Observe(task.task);

        static void Observe(Task t)
        {
            if (t == null) return;
            t.ContinueWith(x => Debug.LogException(x.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => new UniTaskVoid(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        /// <summary>
        /// A fault stays in the task here and is logged only if Forget is called on it; UniTask's
        /// builder for UniTaskVoid reports it as an unobserved exception at once.
        /// </summary>
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
