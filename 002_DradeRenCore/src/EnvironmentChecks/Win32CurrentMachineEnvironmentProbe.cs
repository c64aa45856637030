/*
 * Reads current-machine values through Win32 P/Invoke: horizontal DPI from the desktop device
 * context, monitor count from system metrics, and elevation from the process token. Each helper
 * catches failures and returns 0 or false instead of throwing, and Observe packs the results
 * together with a flag saying whether elevation could actually be read.
 */
using System;
using System.Runtime.InteropServices;

namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// Reads dynamic current-machine values such as elevation, monitor count, and DPI.
/// </summary>
public sealed class Win32CurrentMachineEnvironmentProbe : ICurrentMachineEnvironmentProbe
{
    /// <summary>
    /// Win32 index and access values passed to GetDeviceCaps, GetSystemMetrics and
    /// OpenProcessToken.
    /// </summary>
    private const int LOGPIXELSX = 88;
    private const int SM_CMONITORS = 80;
    private const int TOKEN_QUERY = 0x0008;

    public CurrentMachineEnvironmentObservation Observe()
    {
        var dpiX = GetDpiX();
        // 96 DPI counts as 100 percent, e.g. 144 gives 150 and 120 gives 125; a midpoint such as
        // 108, which gives 112.5, rounds up to 113. An unreadable DPI of 0 stays 0.
        var displayScaling = dpiX > 0
            ? (int)Math.Round(dpiX * 100d / 96d, MidpointRounding.AwayFromZero)
            : 0;
        var monitorCount = GetMonitorCount();
        var hasElevationValue = TryGetProcessElevation(out var isAdministrator);

        return new CurrentMachineEnvironmentObservation(
            DateTimeOffset.Now,
            displayScaling,
            dpiX,
            monitorCount,
            isAdministrator,
            "win32-current-machine",
            hasElevationValue);
    }

    /// <summary>
    /// Returns 0 when no desktop device context is available or any call throws.
    /// </summary>
    private static int GetDpiX()
    {
        IntPtr desktopDc = IntPtr.Zero;
        try
        {
            desktopDc = GetDC(IntPtr.Zero);
            if (desktopDc == IntPtr.Zero)
            {
                return 0;
            }

            return GetDeviceCaps(desktopDc, LOGPIXELSX);
        }
        catch
        {
            return 0;
        }
        finally
        {
            // The device context is released on every path that obtained one, including the early
            // return.
            if (desktopDc != IntPtr.Zero)
            {
                _ = ReleaseDC(IntPtr.Zero, desktopDc);
            }
        }
    }

    private static int GetMonitorCount()
    {
        try
        {
            var count = GetSystemMetrics(SM_CMONITORS);
            // Zero or negative counts are reported as 0.
            return count > 0 ? count : 0;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns false when elevation could not be determined, leaving isAdministrator false; a true
    /// return with isAdministrator false means the process is known not to be elevated.
    /// </summary>
    private static bool TryGetProcessElevation(out bool isAdministrator)
    {
        isAdministrator = false;
        IntPtr tokenHandle = IntPtr.Zero;

        try
        {
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY, out tokenHandle))
            {
                return false;
            }

            var size = Marshal.SizeOf(typeof(TokenElevation));
            if (!GetTokenInformation(
                tokenHandle,
                TokenInformationClass.TokenElevation,
                out TokenElevation tokenElevation,
                size,
                out _))
            {
                return false;
            }

            // Any nonzero value in the token field counts as elevated.
            isAdministrator = tokenElevation.TokenIsElevated != 0;
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            // The token handle is closed whenever it was opened, even if the query failed.
            if (tokenHandle != IntPtr.Zero)
            {
                _ = CloseHandle(tokenHandle);
            }
        }
    }

    /// <summary>
    /// Matches the single 32-bit field the TokenElevation query returns, so it can be passed
    /// directly as an out parameter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct TokenElevation
    {
        public int TokenIsElevated;
    }

    private enum TokenInformationClass
    {
        TokenElevation = 20
    }

    [DllImport("user32.dll")]
    private static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

    [DllImport("gdi32.dll")]
    private static extern int GetDeviceCaps(IntPtr hdc, int index);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int nIndex);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(
        IntPtr processHandle,
        int desiredAccess,
        out IntPtr tokenHandle);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool GetTokenInformation(
        IntPtr tokenHandle,
        TokenInformationClass tokenInformationClass,
        out TokenElevation tokenInformation,
        int tokenInformationLength,
        out int returnLength);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);
}
