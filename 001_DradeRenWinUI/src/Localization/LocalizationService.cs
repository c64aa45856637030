/*
 * Walks a window's element tree and rewrites visible strings in place through LocalizedStrings.
 * ApplyWindow translates the title and then hands the content to Apply. Apply does a depth-first
 * walk with a shared visited set, calling ApplyElement on each node before its children.
 * ApplyElement handles text, string content, tooltips and several same-named string properties
 * found by reflection. EnumerateChildren merges logical containers with the visual tree, so one
 * node can be reached by more than one route.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace DradeRen.WinUI.Localization;

/// <summary>
/// Applies runtime translations to a window and the controls of its pages.
/// </summary>
internal static class LocalizationService
{
    public static void ApplyWindow(Window window)
    {
        // IsLocalizationEnabled is false until LanguageSelector.InitializeFromUserProfile enables
        // it, so calls made earlier leave everything untouched.
        if (!LanguageSelector.IsLocalizationEnabled)
        {
            return;
        }

        window.Title = LocalizedStrings.Get("MainWindow.Title", window.Title);
        if (window.Content is DependencyObject content)
        {
            Apply(content);
        }
    }

    public static void Apply(DependencyObject root)
    {
        if (!LanguageSelector.IsLocalizationEnabled)
        {
            return;
        }

        // A fresh set per call stops a node reached through both its logical parent and the visual
        // tree from being processed twice. It also ends cycles.
        ApplyRecursive(root, new HashSet<DependencyObject>());
    }

    private static void ApplyRecursive(DependencyObject target, HashSet<DependencyObject> visited)
    {
        if (!visited.Add(target))
        {
            return;
        }

        ApplyElement(target);

        foreach (DependencyObject child in EnumerateChildren(target))
        {
            ApplyRecursive(child, visited);
        }
    }

    private static void ApplyElement(DependencyObject target)
    {
        // Elements without a name, or with an empty one, skip the element-specific key and go
        // straight to the text-derived key in GetForElement.
        string? elementName = (target as FrameworkElement)?.Name;

        if (target is TextBlock textBlock)
        {
            string currentText = textBlock.Text;
            string localizedText = LocalizedStrings.GetForElement(elementName, nameof(TextBlock.Text), currentText);
            if (!string.Equals(localizedText, currentText, StringComparison.Ordinal))
            {
                textBlock.Text = localizedText;
            }
        }

        // Only plain string content is translated here. Content that is itself an element is
        // reached as a child instead.
        if (target is ContentControl contentControl && contentControl.Content is string content)
        {
            contentControl.Content = LocalizedStrings.GetForElement(elementName, nameof(ContentControl.Content), content);
        }

        // Reflection lets any control type with a public, readable and writable property of one of
        // these names be handled, such as a header or placeholder. A property that is missing,
        // non-string or blank is left alone.
        ApplyStringProperty(target, elementName, "Header");
        ApplyStringProperty(target, elementName, "Title");
        ApplyStringProperty(target, elementName, "Message");

        ApplyStringProperty(target, elementName, "PlaceholderText");
        ApplyToolTip(target, elementName);
    }

    private static void ApplyToolTip(DependencyObject target, string? elementName)
    {
        object? value = ToolTipService.GetToolTip(target);
        // Tooltips set as objects or elements are skipped. Only plain string tooltips are looked
        // up.
        if (value is not string fallback || string.IsNullOrWhiteSpace(fallback))
        {
            return;
        }

        string localized = LocalizedStrings.GetForElement(elementName, "ToolTip", fallback);
        if (!string.Equals(localized, fallback, StringComparison.Ordinal))
        {
            ToolTipService.SetToolTip(target, localized);
        }
    }

    private static void ApplyStringProperty(object target, string? elementName, string propertyName)
    {
        PropertyInfo? property = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
        if (property is null || !property.CanRead || !property.CanWrite)
        {
            return;
        }

        object? value = property.GetValue(target);
        if (value is not string fallback || string.IsNullOrWhiteSpace(fallback))
        {
            return;
        }

        string localized = LocalizedStrings.GetForElement(elementName, propertyName, fallback);
        if (!string.Equals(localized, fallback, StringComparison.Ordinal))
        {
            property.SetValue(target, localized);
        }
    }

    /// <summary>
    /// Children come from Panel.Children, Border.Child, element Content, ItemsControl items and
    /// then the visual children. Duplicates between these sources are absorbed by the visited set
    /// in ApplyRecursive.
    /// </summary>
    private static IEnumerable<DependencyObject> EnumerateChildren(DependencyObject target)
    {
        if (target is Panel panel)
        {
            foreach (UIElement child in panel.Children)
            {
                yield return child;
            }
        }

        if (target is Border { Child: DependencyObject borderChild })
        {
            yield return borderChild;
        }

        if (target is ContentControl { Content: DependencyObject contentChild })
        {
            yield return contentChild;
        }

        if (target is ItemsControl itemsControl)
        {
            foreach (object? item in itemsControl.Items)
            {
                if (item is DependencyObject itemChild)
                {
                    yield return itemChild;
                }
            }
        }

        int visualChildCount = 0;
        try
        {
            // If the visual tree cannot be queried for this node, it is treated as having no
            // visual children, and only the logical children yielded above are walked.
            visualChildCount = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(target);
        }
        catch
        {
            visualChildCount = 0;
        }

        for (int index = 0; index < visualChildCount; index++)
        {
            yield return Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(target, index);
        }
    }
}
