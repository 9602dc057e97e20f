using System;

namespace SyriRel
{
    /// <summary>
    /// Tracing Information Tool.
    /// </summary>
    public class TimeCode
    {
        /// <summary>
        /// The popTimers does not have a name, and it's using a stack style.
        /// </summary>
        protected static System.Collections.Generic.List<DateTime> popTimers 
            = new System.Collections.Generic.List<DateTime>();

        /// <summary>
        /// The timers object is using a dictionary because we need named timers.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<string, DateTime> timers
            = new System.Collections.Generic.Dictionary<string, DateTime>();

        /// <summary>
        /// Start a timer, this will pop off the stack.
        /// </summary>
        public static void start()
        {
            popTimers.Add(DateTime.Now);
        }

        /// <summary>
        /// Start a timer with a specific name, if the timer exists, return the time it ran for 
        /// and restart the timer.
        /// </summary>
        /// <param name="name">Name of timer.</param>
        /// <returns>Timer time in milliseconds if timer already exists</returns>
        public static int start(string name)
        {
            if(timers.ContainsKey(name))
            {
                int milliseconds = stop(name);
                timers[name] = DateTime.Now;
                return milliseconds;
            }
            else
            {
                timers.Add(name, DateTime.Now);
                return -1;
            }
        }

        /// <summary>
        /// Stop a timer, returns the timer time. This pops the timer off the stack.
        /// </summary>
        public static int stop()
        {
            int last = popTimers.Count - 1;
            DateTime start = popTimers[last];
            popTimers.RemoveAt(last);
            return (int)new TimeSpan(DateTime.Now.Ticks - start.Ticks).TotalMilliseconds;
        }

        /// <summary>
        /// Stop a timer with a specific name, gets the timer time. Removes the timer from 
        /// the timers dictionary.
        /// </summary>
        /// <param name="name">Name of timer.</param>
        public static int stop(string name)
        {
            DateTime start = timers[name];
            timers.Remove(name);
            return (int)new TimeSpan(DateTime.Now.Ticks - start.Ticks).TotalMilliseconds;
        }

        /// <summary>
        /// Stop a timer and restart it, gets the timer time.
        /// </summary>
        public static int stopReset()
        {
            int milliseconds = stop();
            start();
            return milliseconds;
        }

        /// <summary>
        /// Stop a timer with a specific name and restart it, gets the timer time.
        /// </summary>
        /// <param name="name">Name of timer.</param>
        public static int stopReset(string name)
        {
            int milliseconds = stop(name);
            start(name);
            return milliseconds;
        }
    }
}
