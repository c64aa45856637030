/*
 * Pins down which tags LanguageSelector.TryResolveSupportedCulture accepts. Traditional Chinese
 * tags for Taiwan, Hong Kong and Macau resolve to zh-TW, and any English tag resolves to en-US.
 * Case and surrounding spaces are ignored.
 */
using System.Globalization;
using DradeRen.WinUI.Localization;
using Xunit;

namespace DradeRen.WinUI.Tests.Shell;

public sealed class LanguageSelectorTests
{
    [Theory]
    [InlineData("zh-TW", "zh-TW")]
    [InlineData("zh-Hant-TW", "zh-TW")]
    [InlineData("zh-HK", "zh-TW")]
    [InlineData("ZH-mo", "zh-TW")]
    [InlineData("en", "en-US")]
    [InlineData("EN-gb", "en-US")]
    [InlineData("  en-US  ", "en-US")]
    public void SupportedTagsMapToTheirCulture(string language, string expected)
    {
        Assert.True(LanguageSelector.TryResolveSupportedCulture(language, out CultureInfo? culture));
        Assert.Equal(expected, culture.Name);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("zh-CN")]
    [InlineData("zh-Hans-HK")]
    [InlineData("zh")]
    [InlineData("fr-FR")]
    public void OtherTagsMatchNothing(string? language)
    {
        Assert.False(LanguageSelector.TryResolveSupportedCulture(language, out CultureInfo? culture));
        Assert.Null(culture);
    }
}
