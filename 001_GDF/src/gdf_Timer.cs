/*
 * Counts calls to gdf_Update, one per frame since intervals are given in frames, and raises
 * OnTimerElapsed when the count reaches the interval, either repeatedly or once as a timeout.
 */
using System;

namespace GDF
{
    //publiek
    public class gdf_Timer
    {
        private bool timeoutfunction = false;
        private int interval;
        private int framesElapsed;
        public bool Enabled = false;

        public delegate void TimerElapsedEvent();
        public event TimerElapsedEvent OnTimerElapsed;

        /// <summary>
        /// The frame count is not reset, so frames counted before the call carry over.
        /// </summary>
        public void SetInterval(int frames, bool enabled = true)
        {
            interval = frames;
            Enabled = enabled;
            timeoutfunction = false;
        }

        public void SetTimeout(int frames, bool enabled = true)
        {
            interval = frames;
            Enabled = enabled;
            timeoutfunction = true;
        }

        public void gdf_Update()
        {
            if (Enabled)
            {
                // The count grows only on calls that don't fire, so with interval 3 the event
                // fires on every fourth call. The timeout flag is read after the handlers run, so
                // a handler that calls SetInterval keeps the timer repeating.
                if (framesElapsed >= interval)
                {
                    OnTimerElapsed?.Invoke();
                    framesElapsed = 0;

                    if(timeoutfunction)
                    {
                        Enabled = false;
                    }
                }
                else
                {
                    framesElapsed++;
                }
            }
        }

        public void Clear()
        {
            if (OnTimerElapsed != null)
            {
                foreach (Delegate del in OnTimerElapsed.GetInvocationList())
                {
                    OnTimerElapsed -= (TimerElapsedEvent)del;
                }
            }
            Enabled = false;
        }
    }
}
