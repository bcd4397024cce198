/*
 * Runs an async delegate to completion and blocks the caller until it finishes, returning its
 * result or rethrowing its exception. Both overloads share one task factory bound to the default
 * thread-pool scheduler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ApiModels2.Helpers
{
    public static class AsyncHelper
    {
        /// <summary>
        /// TaskScheduler.Default starts the delegate on a thread-pool thread, so awaits inside it
        /// do not resume on the blocked caller's synchronization context.
        /// </summary>
        private static readonly TaskFactory _myTaskFactory = new TaskFactory(CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        public static T1 RunSync<T1>(Func<Task<T1>> func)
        {
            // StartNew on a Func<Task<T1>> yields Task<Task<T1>>, and Unwrap makes GetResult wait
            // for the inner task. GetAwaiter().GetResult rethrows the first inner exception rather
            // than wrapping it in an AggregateException.
            return _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
