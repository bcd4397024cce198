/*
 * Runs an action at most once per wait window and drops calls that arrive inside it, rather than
 * delaying them. The first call always runs because lastRun starts at DateTime.MinValue. With 300
 * ms, calls at 0, 100 and 350 ms run the first and the third.
 */
using System;
using Xamarin.Forms;

namespace SolriDex
{
    public class Throttler
    {
        int MillisecondsToWait;
        DateTime lastRun = DateTime.MinValue;

        public Throttler(int millisecondsToWait = 300)
        {
            MillisecondsToWait = millisecondsToWait;
        }

        public void Run(Action func, bool runInMainThread = true)
        {
            var now = DateTime.Now;
            if ((now - lastRun).TotalMilliseconds < MillisecondsToWait)
            {
                return;
            }
            // Stamped when a call is accepted, before the action runs or is queued.
            lastRun = now;

            if (runInMainThread)
            {
                Device.BeginInvokeOnMainThread(func);
            }
            else
            {
                func();
            }
        }
    }
}
