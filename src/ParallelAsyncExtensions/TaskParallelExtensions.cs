/*
 * Runs an asynchronous function over every item of a sequence with a bounded number of concurrent
 * workers, optionally passing the non-null results to a callback. The three shorter entry points
 * forward to ProcessCollectAsync, which loads the items into a concurrent queue and starts that
 * many worker loops. Each worker asks a shared context to dequeue one item and start its task,
 * awaiting it before taking another, so no more tasks run at once than there are workers. A linked
 * cancellation source, optionally timed, stops workers between items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ParallelAsyncExtensions
{
    internal static class TaskParallelExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task ProcessAllAsync<TItem, TResult>(
            this IEnumerable<TItem> list,
            Func<TItem, CancellationToken, Task<TResult>> task)
        {
            // The worker count defaults to twice the processor count, e.g. 16 workers on 8 cores,
            // and Timeout.Infinite (-1) means no timeout.
            await list.ProcessCollectAsync(Environment.ProcessorCount * 2, Timeout.Infinite, task, null,
                CancellationToken.None).ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task ProcessWithDegreeAsync<TItem, TResult>(
            this IEnumerable<TItem> list, int count,
            Func<TItem, CancellationToken, Task<TResult>> task)
        {
            await list.ProcessCollectAsync(count, Timeout.Infinite, task, null, CancellationToken.None).ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task ProcessWithDegreeCancellableAsync<TItem, TResult>(
            this IEnumerable<TItem> list, int count,
            Func<TItem, CancellationToken, Task<TResult>> task,
            CancellationToken token)
        {
            await list.ProcessCollectAsync(count, Timeout.Infinite, task, null, token).ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task ProcessCollectAsync<TItem, TResult>(
            this IEnumerable<TItem> list, int count, int waitTimeout,
            Func<TItem, CancellationToken, Task<TResult>> task,
            Action<TResult[]> action, CancellationToken token)
        {
            var source = new WorkItemSource<TItem, TResult>();
            source.TaskFunc = task;
            // The sequence is enumerated here and again when the queue is built.
            var total = list.Count();
            // An empty sequence returns before the argument checks, so a null task only throws
            // when there are items.
            if (total == 0) return;
            if (source.TaskFunc == null)
                throw new ArgumentNullException(
                    LicenseValidation.LicenseChecker.LookupString(4786));
            if (count < 1)
                throw new ArgumentOutOfRangeException(
                    LicenseValidation.LicenseChecker.LookupString(4798));
            // No more workers than items are started: with 3 items and a count of 8, only 3
            // workers run.
            if (count > total)
                count = total;
            var results = new ConcurrentBag<TResult>();
            source.ItemQueue = new ConcurrentQueue<TItem>(list);
            var tasks = new List<Task>();
            var context = new WorkerContext<TItem, TResult>();
            context.queueContext = source;
            // Either the caller's token or the timeout can cancel this source, and its token is
            // also passed to each item's task.
            context.cancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
            try
            {
                // A value of -1 (Timeout.Infinite) never triggers cancellation.
                context.cancellation.CancelAfter(waitTimeout);
                for (var i = 0; i < count; i++)
                    tasks.Add(RunWorkerAsync<TItem, TResult>(
                        context.taskDelegate ?? (context.taskDelegate = context.DequeueAndInvoke),
                        results, context.cancellation.Token));
                // If any item's task faults, the exception surfaces here, the source is still
                // disposed, and the callback is skipped.
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            finally
            {
                if (context.cancellation != null) context.cancellation.Dispose();
            }

            if (action == null) return;
            // The bag keeps no order, so results are in no particular order; nulls are dropped and
            // the callback runs only if one or more results remain.
            var collected = results.Where(result => result != null).ToArray();
            if (collected != null && collected.Length > 0)
                action(collected);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static async Task RunWorkerAsync<TItem, TResult>(
            Func<Task<TResult>> taskFunc, ConcurrentBag<TResult> results,
            CancellationToken token)
        {
            // Cancellation is checked only before taking the next item, so a task already started
            // is still awaited.
            while (token.IsCancellationRequested == false)
            {
                var pending = taskFunc.Invoke();
                // A null task means the queue is empty, which ends this worker.
                if (pending == null) break;
                var result = await pending.ConfigureAwait(false);
                results.Add(result);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<T> ToListOrNull<T>(
            this IEnumerable<T> list)
        {
            // A non-null sequence is copied into a new list, and null stays null.
            if (list != null) return new List<T>(list);
            return null;
        }

        private sealed class WorkItemSource<TItem, TResult>
        {
            public ConcurrentQueue<TItem> ItemQueue;
            public Func<TItem, CancellationToken, Task<TResult>> TaskFunc;
        }

        /// <summary>
        /// Holds the queue, task function and cancellation source shared by all workers of one
        /// call.
        /// </summary>
        private sealed class WorkerContext<TItem, TResult>
        {
            public CancellationTokenSource cancellation;
            public WorkItemSource<TItem, TResult> queueContext;
            public Func<Task<TResult>> taskDelegate;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal Task<TResult> DequeueAndInvoke()
            {
                TItem item;
                // TryDequeue hands each item to exactly one worker, even when several call this at
                // once.
                if (queueContext.ItemQueue.TryDequeue(out item)) return queueContext.TaskFunc(item, cancellation.Token);
                return null;
            }
        }
    }
}
