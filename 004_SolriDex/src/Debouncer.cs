/*
 * Delays an action and restarts the delay on each new call, so only the last call in a burst runs.
 * Each Run cancels every pending token source, then starts a fresh delay. A continuation that
 * wakes up uncancelled invokes the action and clears the list. With the default 300 ms, calls at
 * 0, 100 and 200 ms give one run near 500 ms.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolriDex
{
    class Debouncer
    {
        int MillisecondsToWait;
        /// <summary>
        /// Token sources of pending delays; the list is replaced with an empty one after each run
        /// so it does not keep growing.
        /// </summary>
        List<CancellationTokenSource> StepperCancelTokens = new List<CancellationTokenSource>();

        public Debouncer(int millisecondsToWait = 300)
        {
            MillisecondsToWait = millisecondsToWait;
        }

        public void Run(Action func, bool runInMainThread = true)
        {
            CancelAllStepperTokens();

            var newTokenSrc = new CancellationTokenSource();
            StepperCancelTokens.Add(newTokenSrc);

            Task.Delay(MillisecondsToWait, newTokenSrc.Token).ContinueWith(task =>
            {
                // ContinueWith runs even when the delay was canceled, so this check is what stops
                // superseded calls from running.
                if (!newTokenSrc.IsCancellationRequested)
                {
                    if (runInMainThread)
                    {
                        // Queues the action on the UI thread and returns at once, so the cleanup
                        // below can run before the action does.
                        Device.BeginInvokeOnMainThread(func);
                    }
                    else
                    {
                        func.Invoke();
                    }

                    CancelAllStepperTokens();
                    StepperCancelTokens = new List<CancellationTokenSource>();
                }
            });
        }

        private void CancelAllStepperTokens()
        {
            foreach (var canceler in StepperCancelTokens)
            {
                if (!canceler.IsCancellationRequested)
                {
                    canceler.Cancel();
                }
            }
        }
    }
}
