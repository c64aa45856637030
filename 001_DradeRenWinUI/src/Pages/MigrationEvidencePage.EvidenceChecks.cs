/*
 * Evidence checks inspect WinUI controls and record results in one EvidenceState that each helper
 * takes by ref. Every helper counts its check first and adds a message to failures only when its
 * condition fails, so the count covers passed and failed checks alike. The failures list must be
 * created before any helper runs. ItemsOf turns an ItemsControl's contents into strings for the
 * item checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using DradeRen.WinUI.Localization;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.Storage.Pickers;
using Windows.Graphics;
using Windows.Storage.Pickers;

namespace DradeRen.WinUI.Pages;

public sealed partial class MigrationEvidencePage : Page
{
    private static void Check(string name, CheckBox checkBox, ref EvidenceState state)
    {
        state.checks++;
        // A null IsChecked, the indeterminate state, counts as unchecked.
        if (!checkBox.IsChecked.GetValueOrDefault())
        {
            state.failures.Add(name + " is not checked.");
        }
    }

    private static void Present(string name, TextBox textBox, ref EvidenceState state)
    {
        state.checks++;
        // Text made only of whitespace counts as empty.
        if (string.IsNullOrWhiteSpace(textBox.Text))
        {
            state.failures.Add(name + " is empty.");
        }
    }

    private static void Text(string name, TextBlock textBlock, ref EvidenceState state)
    {
        state.checks++;
        if (string.IsNullOrWhiteSpace(textBlock.Text))
        {
            state.failures.Add(name + " is empty.");
        }
    }

    private static void TextContains(
        string name,
        TextBlock textBlock,
        string expected,
        ref EvidenceState state)
    {
        state.checks++;
        // The match is ordinal and case-sensitive. Blank text fails even when expected is empty.
        if (string.IsNullOrWhiteSpace(textBlock.Text)
            || !textBlock.Text.Contains(expected, StringComparison.Ordinal))
        {
            state.failures.Add(name + " does not contain " + expected + ".");
        }
    }

    private static void ItemsAtLeast(
        string name,
        ItemsControl itemsControl,
        int minimumCount,
        ref EvidenceState state)
    {
        state.checks++;
        if (ItemsOf(itemsControl).Count < minimumCount)
        {
            state.failures.Add(name + " has too few items.");
        }
    }

    private static void ItemContains(
        string name,
        ItemsControl itemsControl,
        string expected,
        ref EvidenceState state)
    {
        state.checks++;
        // The check passes if any single item contains expected as a substring. For example, items
        // "alpha" and "beta" pass for "et" and fail for "Et".
        if (!ItemsOf(itemsControl).Any(item => item.Contains(expected, StringComparison.Ordinal)))
        {
            state.failures.Add(name + " does not contain " + expected + ".");
        }
    }

    internal static IReadOnlyList<string> ItemsOf(ItemsControl itemsControl)
    {
        // A string ItemsSource is copied as it is. Otherwise Items is used, and null items become
        // empty strings.
        if (itemsControl.ItemsSource is IEnumerable<string> strings)
        {
            return strings.ToArray();
        }

        return itemsControl.Items
            .Cast<object?>()
            .Select(item => item?.ToString() ?? string.Empty)
            .ToArray();
    }

    private static void Enabled(string name, Control control, ref EvidenceState state)
    {
        state.checks++;
        if (!control.IsEnabled)
        {
            state.failures.Add(name + " is disabled.");
        }
    }

    /// <summary>
    /// Helpers take this struct by ref so their updates reach the caller's copy.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct EvidenceState
    {
        public int checks;
        public List<string> failures;
    }
}
