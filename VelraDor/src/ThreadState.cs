/*
 * Stores the main thread's managed ID once at startup so IsOnMainThread can compare the calling
 * thread against it.
 */
using System;

namespace VelraDor
{
    public static class ThreadState
    {
        public static int MainThreadID { get; private set; }

        public static void Initialize(int mainThreadID)
        {
            MainThreadID = mainThreadID;
        }

        public static bool IsOnMainThread()
        {
            return Environment.CurrentManagedThreadId == MainThreadID;
        }
    }
}
