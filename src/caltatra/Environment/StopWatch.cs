/*
 * Times code sections with the Win32 high-resolution performance counter. Timers live in one
 * static list shared by all callers and are addressed by index. Start records a start tick and
 * returns the index, Stop records the stop tick, and Duration turns the difference into seconds.
 * The StopAndShow and StopAndLog methods stop a timer and then remove it from the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace caltatra.Environment
{
    public static class StopWatch
    {
        /// <summary>
        /// startTime and stopTime are raw counter ticks; stopTime stays 0 until Stop runs for that
        /// entry.
        /// </summary>
        private struct WatchInfo
        {
            public long startTime;
            public long stopTime;

            public WatchInfo(long _start, long _stop)
            {
                startTime = _start;
                stopTime = _stop;
            }
            public WatchInfo(long _start) : this(_start, 0) { }

        }

        private static List<WatchInfo> watchInfos = new List<WatchInfo>();

        /// <summary>
        /// Ticks per second, read again by every Start; it is 0 until a Start has run.
        /// </summary>
        private static long freq;

        [DllImport("kernel32.dll")]
        static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("kernel32.dll")]
        static extern bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// Start a stopwatch
        /// </summary>
        /// <param name="multiClock">False=reset existing timers ; true=dont reset existing timers</param>
        /// <returns>Timer Index</returns>
        public static int Start(Boolean multiClock)
        {   //Threading Sleep
            // Yields the rest of the thread's time slice before the start tick is read.
            Thread.Sleep(0);


            if (!QueryPerformanceFrequency(out freq))
            {
                throw new Exception("StopWatch not supported!");
            }
            long currentTime = 0;
            QueryPerformanceCounter(out currentTime);
            // With multiClock, a new slot is appended and its index returned, e.g. the third timer
            // started this way gets 2. Without it, only slot 0 is replaced or created, the other
            // slots are kept, and 0 is returned.
            if (multiClock)
            {
                lock (watchInfos)
                {
                    watchInfos.Add(new WatchInfo(currentTime));
                    return (watchInfos.Count - 1);
                }
            }
            else
            {
                lock (watchInfos)
                {
                    if (watchInfos.Count == 0)
                        watchInfos.Add(new WatchInfo(currentTime));
                    else
                        watchInfos[0] = new WatchInfo(currentTime);
                }
            }

            return 0;
        }

        public static void Reset()
        {
            watchInfos.Clear();
        }

        public static void Start()
        {
            StopWatch.Start(false);
        }

        public static void Stop(int Index)
        {
            long currentTime = 0;
            // The tick is read before waiting on the lock, so time spent blocked on the lock is
            // not counted.
            QueryPerformanceCounter(out currentTime);
            lock (watchInfos)
            {
                watchInfos[Index] = new WatchInfo(watchInfos[Index].startTime, currentTime);
            }
        }

        public static void Stop()
        {
            Stop(0);
        }

        public static double Duration(int Index)
        {
            lock (watchInfos)
            {
                // Seconds are ticks divided by frequency, e.g. 3,000,000 ticks at 10,000,000 per
                // second gives 0.3. Stop must have run for this index first, because stopTime is 0
                // until then.
                return (double)(watchInfos[Index].stopTime - watchInfos[Index].startTime) / (double)freq;
            }
        }

        public static double ActualDuration(int Index)
        {
            lock (watchInfos)
            {
                long currentTime = 0;
                QueryPerformanceCounter(out currentTime);
                return (double)(currentTime - watchInfos[Index].startTime) / (double)freq;
            }
        }

        public static double Duration()
        {
            return StopWatch.Duration(0);
        }

        public static void StopAndShow(int Index, string text)
        {
            Stop(Index);
            Console.WriteLine(Convert.ToString(Duration(Index)) + text);
            lock (watchInfos)
            {
                // Removing the entry shifts every later timer down one index, so an index held for
                // a later timer now refers to the next one.
                watchInfos.RemoveAt(Index);
            }
        }

        public static void StopAndShow(string text)
        {
            StopWatch.StopAndShow(0, text);
        }

        public static void StopAndShow(int Index)
        {
            StopWatch.StopAndShow(Index, "");
        }

        public static void StopAndShow()
        {
            StopWatch.StopAndShow(0, "");
        }

        public static void StopAndLog(int Index, string text, string source)
        {
            Stop(Index);
            lock (watchInfos)
            {
                watchInfos.RemoveAt(Index);
            }
        }

        public static void StopAndLog(string text, string source)
        {
            StopWatch.StopAndLog(0, text, source);
        }

    }
}
