/*
 * Checks that, under the zh-TW UI culture, LocalizedStrings returns Traditional Chinese resource
 * text and gives back the fallback for an unknown key. It also checks that the dashboard safety
 * summary is localized.
 */
using System.Globalization;
using DradeRen.WinUI.Localization;
using DradeRen.WinUI.ViewModels;
using Xunit;

namespace DradeRen.WinUI.Tests.Shell;

public sealed class TraditionalChineseStringsTests
{
    [Fact]
    public void TraditionalChineseUiReadsTheResourceTextAndFallsBackForUnknownKeys()
    {
        // The culture is restored in finally so later code on this thread does not run under
        // zh-TW.
        CultureInfo previous = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("zh-TW");
        try
        {
            Assert.Equal("執行", LocalizedStrings.Get("ShellNavigation.run.Content", "Run"));
            Assert.Equal("正式環境已鎖定", LocalizedStrings.Get("Shell.Status.ProductionLocked", "Production locked"));
            Assert.Equal("Unknown", LocalizedStrings.Get("Shell.Status.Unknown", "Unknown"));
            string safetySummary = new DashboardPageViewModel().CreateState().SafetySummary;
            Assert.Contains("正式環境寫入: 已停用", safetySummary);
            // WinForms and WinUI are removed first because they may stay in English; any other run
            // of two or more lowercase letters fails the test.
            Assert.DoesNotMatch("[a-z]{2,}", safetySummary.Replace("WinForms", string.Empty).Replace("WinUI", string.Empty));
            Assert.Equal("單一螢幕", LocalizedStrings.GetText("Single monitor"));
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }
    }
}
