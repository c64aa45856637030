/*
 * Makes the Windows App SDK runtime start loading when this assembly's module is initialized,
 * before other code in it runs.
 */
using System.Runtime.CompilerServices;
using Microsoft.Windows.Foundation;
using Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    internal class AutoInitialize
    {
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
