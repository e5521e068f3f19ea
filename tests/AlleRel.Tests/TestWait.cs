/*
 * Polls a condition every 50 ms until it holds or the timeout passes, then checks once more at the
 * deadline so a late success still counts.
 */
using System;
using System.Threading;

namespace AlleRel.Tests
{
    internal static class TestWait
    {
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
