/*
 * Sleep helpers, one of which logs the wait, and a check that treats any RC value of 10000 or more
 * as an error.
 */
using System;
using System.Threading;

namespace PanConnectionCS
{
    public class Utilities
    {
        public static void Sleep(int time_ms)
        {
            Logger.Log(String.Format("sleeping for {0} ms", time_ms));
            SleepNoLog(time_ms);
        }

        public static void SleepNoLog(int time_ms)
        {
            Thread.Sleep(time_ms);
        }

        public static bool IsError(RC rc)
        {
            return (int)rc >= 10000;
        }
    }
}
