using System;
using System.Threading;

namespace App
{
    /// <summary>
    /// One running instance: the second start asks the first one to come to the front and ends.
    /// </summary>
    internal static class RestartState
    {
        private const string MutexName = "PackageAssistant_SingleInstance";

        private static readonly IntPtr HwndBroadcast = (IntPtr)0xffff;

        // Held for the whole life of the process, so the name stays taken.
        private static Mutex _instanceMutex;

        // Another instance already runs
        internal static bool ace()
        {
            _instanceMutex = new Mutex(true, MutexName, out bool createdNew);
            return !createdNew;
        }

        // Tells the running instance's main window to come to the front
        internal static void acf()
            => NativeWindowMethods.PostMessage(HwndBroadcast, NativeWindowMethods.ShowMeMessageId, IntPtr.Zero, IntPtr.Zero);
    }
}
