/*
 * Checks how LocalizedStrings builds resource keys from display text, and what it returns when a
 * key or resource is missing. The private CreateTextResourceKey is reached through reflection. The
 * fallback test switches the UI culture for its body and restores it in finally.
 */
using System.Globalization;
using System.Reflection;
using DradeRen.WinUI.Localization;
using Xunit;

namespace DradeRen.WinUI.Tests.Localization;

public sealed class LocalizedStringsTests
{
    [Theory]
    [InlineData("Open file...", "Text.Open_file")]
    [InlineData("  Gate 2: blocked (strict)  ", "Text.Gate_2_blocked_strict")]
    [InlineData("--> ...", "Text.Value")]
    public void TextKeysKeepLettersAndDigitsAndJoinTheRestWithOneUnderscore(string text, string expected)
    {
        // Runs of characters other than letters and digits become one underscore and are trimmed
        // at the ends. For example, "  Gate 2: blocked (strict)  " gives
        // Text.Gate_2_blocked_strict, and text with no letters or digits gives Text.Value.
        Assert.Equal(expected, CreateTextResourceKey(text));
    }

    [Fact]
    public void LongTextKeysAreCutAndKeptDistinctByAHash()
    {
        string prefix = new('a', 120);

        string first = CreateTextResourceKey(prefix + " one");
        string second = CreateTextResourceKey(prefix + " two");

        // A key built from 120 a's plus a suffix is cut to 105 characters: Text. (5), 91 a's, an
        // underscore, and an 8-digit lowercase hex hash. The hash differs for the two endings, so
        // the two keys stay distinct.
        Assert.Equal(105, first.Length);
        Assert.StartsWith("Text." + new string('a', 91) + "_", first);
        Assert.Matches("_[0-9a-f]{8}$", first);
        Assert.NotEqual(first, second);
    }

    [Theory]
    [InlineData("zh-TW")]
    [InlineData("en-US")]
    public void BlankKeysUnknownKeysAndMissingResourcesGiveTheFallback(string uiCulture)
    {
        CultureInfo previous = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(uiCulture);
        try
        {
            Assert.Equal("Run", LocalizedStrings.Get(" ", "Run"));
            Assert.Equal("Open file...", LocalizedStrings.GetText("Open file..."));
            Assert.Equal("  ", LocalizedStrings.GetText("  "));
            Assert.Equal(
                uiCulture == "zh-TW" ? "執行" : "Run",
                LocalizedStrings.GetForElement("ShellNavigation.run", "Content", "Run"));
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }
    }

    private static string CreateTextResourceKey(string text)
    {
        MethodInfo method = typeof(LocalizedStrings).GetMethod("CreateTextResourceKey", BindingFlags.NonPublic | BindingFlags.Static)!;
        return (string)method.Invoke(null, new object[] { text })!;
    }
}
