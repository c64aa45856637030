/*
 * Switches the current UI culture to zh-TW and checks that two known keys return their resource
 * text while an unknown key returns the given fallback. The finally block restores the previous
 * culture so later tests keep their own.
 */
using System.Globalization;
using DradeRen.WinUI.Localization;
using Xunit;

namespace DradeRen.WinUI.Tests.Shell;

public sealed class TraditionalChineseStringsTests
{
    [Fact]
    public void TraditionalChineseUiReadsTheResourceTextAndFallsBackForUnknownKeys()
    {
        CultureInfo previous = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("zh-TW");
        try
        {
            Assert.Equal("執行", LocalizedStrings.Get("ShellNavigation.run.Content", "Run"));
            Assert.Equal("正式環境已鎖定", LocalizedStrings.Get("Shell.Status.ProductionLocked", "Production locked"));
            Assert.Equal("Unknown", LocalizedStrings.Get("Shell.Status.Unknown", "Unknown"));
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }
    }
}
