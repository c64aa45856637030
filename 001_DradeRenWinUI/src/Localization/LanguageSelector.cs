/*
 * Picks the UI culture once at startup and applies it process-wide, choosing only between en-US
 * and zh-TW. InitializeFromUserProfile first checks the disable variable. If localization stays
 * on, it tries the forced-culture variable, then the Windows language list, then the current and
 * installed UI cultures, and finally falls back to English. ApplyCulture then stores the result in
 * ActiveUICulture and sets the thread and default cultures, which LocalizedStrings later reads
 * through CultureInfo.CurrentUICulture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Windows.Globalization;
using Windows.System.UserProfile;

namespace DradeRen.WinUI.Localization;

/// <summary>
/// Selects the desired UI language based on the user's Windows language list.
/// </summary>
internal static class LanguageSelector
{
    /// <summary>
    /// The forced value counts only if it maps to a supported culture; an unsupported value such as
    /// "fr-FR" is ignored and the normal search runs.
    /// </summary>
    internal const string ForceCultureEnvironmentVariable = "AGT_WINUI_FORCE_CULTURE";
    /// <summary>
    /// This is read only by IsTruthy, so it is honoured only for "1", "true" or "yes" in any
    /// casing, with no trimming.
    /// </summary>
    internal const string DisableLocalizationEnvironmentVariable = "AGT_WINUI_DISABLE_LOCALIZATION";
    private static readonly CultureInfo EnglishFallbackCulture = CultureInfo.GetCultureInfo("en-US");
    private static readonly CultureInfo TraditionalChineseCulture = CultureInfo.GetCultureInfo("zh-TW");

    public static bool IsLocalizationEnabled { get; private set; }
    /// <summary>
    /// This stays en-US until InitializeFromUserProfile runs, and it is also the result whenever
    /// localization is off.
    /// </summary>
    public static CultureInfo ActiveUICulture { get; private set; } = EnglishFallbackCulture;

    /// <summary>
    /// The caller's flag and the environment must both allow localization. Either way a culture is
    /// applied, so a disabled run still switches the process to en-US.
    /// </summary>
    public static void InitializeFromUserProfile(bool enableLocalization)
    {
        IsLocalizationEnabled = enableLocalization && !IsDisabledByEnvironment();
        CultureInfo culture = IsLocalizationEnabled ? ResolvePreferredCulture() : EnglishFallbackCulture;
        ApplyCulture(culture);
    }

    private static bool IsDisabledByEnvironment()
    {
        return IsTruthy(System.Environment.GetEnvironmentVariable(DisableLocalizationEnvironmentVariable));
    }

    private static CultureInfo ResolvePreferredCulture()
    {
        string? forcedCulture = System.Environment.GetEnvironmentVariable(ForceCultureEnvironmentVariable);
        if (TryResolveSupportedCulture(forcedCulture, out CultureInfo? forced))
        {
            return forced;
        }

        // The first supported entry wins. Because the enumerator is lazy, later sources are never
        // read once a match is found.
        foreach (string language in EnumerateUserLanguages())
        {
            if (TryResolveSupportedCulture(language, out CultureInfo? candidate))
            {
                return candidate;
            }
        }

        return EnglishFallbackCulture;
    }

    /// <summary>
    /// The language list is copied out before yielding because C# forbids yield return inside a try
    /// block that has a catch. A failed read just skips to the two CultureInfo names.
    /// </summary>
    private static IEnumerable<string> EnumerateUserLanguages()
    {
        IReadOnlyList<string>? languages = null;
        try
        {
            languages = GlobalizationPreferences.Languages;
        }
        catch
        {
            languages = null;
        }

        if (languages is not null)
        {
            foreach (string language in languages)
            {
                yield return language;
            }
        }

        yield return CultureInfo.CurrentUICulture.Name;
        yield return CultureInfo.InstalledUICulture.Name;
    }

    /// <summary>
    /// "zh-Hant-TW" and "zh-HK" give zh-TW, "en-GB" gives en-US, and "zh-CN", "ja", null or blank
    /// give false.
    /// </summary>
    internal static bool TryResolveSupportedCulture(string? language, [NotNullWhen(true)] out CultureInfo? culture)
    {
        culture = null;

        if (string.IsNullOrWhiteSpace(language))
        {
            return false;
        }

        string normalized = language.Trim();
        if (IsTraditionalChineseLanguage(normalized))
        {
            culture = TraditionalChineseCulture;
            return true;
        }

        // Any tag beginning with "en" is accepted, and all of them collapse to en-US.
        if (normalized.StartsWith("en", StringComparison.OrdinalIgnoreCase))
        {
            culture = EnglishFallbackCulture;
            return true;
        }

        return false;
    }

    private static bool IsTraditionalChineseLanguage(string language)
    {
        return language.StartsWith("zh-TW", StringComparison.OrdinalIgnoreCase)
            || language.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase)
            || language.StartsWith("zh-HK", StringComparison.OrdinalIgnoreCase)
            || language.StartsWith("zh-MO", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsTruthy(string? value)
    {
        return value is not null
            && (value.Equals("1", StringComparison.OrdinalIgnoreCase)
                || value.Equals("true", StringComparison.OrdinalIgnoreCase)
                || value.Equals("yes", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Setting both the current and the DefaultThread values makes later-created threads pick up
    /// the same culture as the calling thread.
    /// </summary>
    private static void ApplyCulture(CultureInfo culture)
    {
        ActiveUICulture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;

        try
        {
            ApplicationLanguages.PrimaryLanguageOverride = culture.Name;
        }
        catch
        {
            // Culture switching still works without this override.
        }
    }
}
