using System;
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal static class NativeMethods
    {
        // Loading the DLL is what matters; the runtime exists only on Windows, so the tests
        // that load this assembly elsewhere skip it.
        internal static int WindowsAppRuntime_EnsureIsLoaded()
        {
            return OperatingSystem.IsWindows() ? EnsureIsLoaded() : 0;
        }

        [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int EnsureIsLoaded();
    }
}
