/*
 * Resolves UI strings from the assembly's embedded ResourceManager for the current UI culture,
 * always returning the caller's fallback when no entry exists. GetForElement tries an
 * element-and-property key first and then a key derived from the fallback text itself, built by
 * CreateTextResourceKey.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Text;

namespace DradeRen.WinUI.Localization;

/// <summary>
/// Looks up WinUI UI strings from the packaged resource files.
/// </summary>
internal static class LocalizedStrings
{
    /// <summary>
    /// LocalizationNamespaceTail is a const, so it is usable in this initializer even though it is
    /// declared further down.
    /// </summary>
    private static readonly ResourceManager ResourceManager = new(
        GetResourceBaseName(),
        typeof(LocalizedStrings).Assembly);

    public static string Get(string key, string fallback)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return fallback;
        }

        try
        {
            // The lookup follows CultureInfo.CurrentUICulture as set by LanguageSelector. A null
            // result means no entry and becomes the fallback.
            return ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? fallback;
        }
        catch (MissingManifestResourceException)
        {
            return fallback;
        }
    }

    /// <summary>
    /// For example, a button named "SaveButton" with content "Save" tries "SaveButton.Content" and
    /// then "Text.Save". An element value that equals the fallback counts as a miss.
    /// </summary>
    public static string GetForElement(string? elementName, string propertyName, string fallback)
    {
        if (!string.IsNullOrWhiteSpace(elementName))
        {
            string elementKey = elementName + "." + propertyName;
            string elementValue = Get(elementKey, fallback);
            if (!string.Equals(elementValue, fallback, StringComparison.Ordinal))
            {
                return elementValue;
            }
        }

        return GetText(fallback);
    }

    public static string GetText(string fallback)
    {
        if (string.IsNullOrWhiteSpace(fallback))
        {
            return fallback;
        }

        return Get(CreateTextResourceKey(fallback), fallback);
    }

    /// <summary>
    /// For example, "Save file..." becomes "Text.Save_file", and "!!!" becomes "Text.Value". Keys
    /// longer than 112 characters keep their first 96 characters plus "_" and eight hex digits,
    /// which gives 105 in total.
    /// </summary>
    private static string CreateTextResourceKey(string text)
    {
        const string Prefix = "Text.";
        StringBuilder builder = new(Prefix);
        bool previousUnderscore = false;

        foreach (char c in text.Trim())
        {
            if (char.IsLetterOrDigit(c))
            {
                builder.Append(c);
                previousUnderscore = false;
            }
            else if (!previousUnderscore)
            {
                builder.Append('_');
                previousUnderscore = true;
            }
        }

        while (builder.Length > Prefix.Length && builder[builder.Length - 1] == '_')
        {
            builder.Length--;
        }

        if (builder.Length == Prefix.Length)
        {
            builder.Append("Value");
        }

        if (builder.Length <= 112)
        {
            return builder.ToString();
        }

        // The hash is taken over the untrimmed input, so texts that share their first 96 key
        // characters still get different keys.
        return builder.ToString(0, 96) + "_" + StableHash(text).ToString("x8");
    }

    private static string GetResourceBaseName()
    {
        string localizationNamespace = typeof(LocalizedStrings).Namespace ?? string.Empty;
        // Strips the trailing ".Localization" from this namespace, so the resources resolve at
        // DradeRen.WinUI.Resources.Strings.
        string rootNamespace = localizationNamespace.EndsWith(LocalizationNamespaceTail, StringComparison.Ordinal)
            ? localizationNamespace[..^LocalizationNamespaceTail.Length]
            : localizationNamespace;
        return rootNamespace + ".Resources.Strings";
    }

    /// <summary>
    /// Each UTF-16 char is xored into the hash and then multiplied, relying on unsigned
    /// wrap-around, so the suffix is the same in every run.
    /// </summary>
    private static uint StableHash(string text)
    {
        const uint offset = 2166136261;
        const uint prime = 16777619;
        uint hash = offset;
        foreach (char c in text)
        {
            hash ^= c;
            hash *= prime;
        }

        return hash;
    }

    private const string LocalizationNamespaceTail = ".Localization";
}
