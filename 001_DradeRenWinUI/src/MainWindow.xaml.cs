/*
 * Builds and drives the main window shell, which has a navigation list on the left and a content
 * frame on the right. The constructor takes the XAML-defined elements, finds the status text
 * blocks and the default route item, and applies localization. Later, the Loaded handler or
 * EnsureVisibleShellReady selects the default route once, navigates the frame and forces a layout
 * pass. Navigation goes through NavigateTo, which maps a route tag to a page type and re-applies
 * page localization after each move. Two smoke-test entry points check the shell's layout, colors,
 * labels and per-page surfaces, and return counts with joined failure messages.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using DradeRen.WinUI.Localization;

namespace DradeRen.WinUI;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// The three status labels below serve three roles: the text shown, the key used to find the
    /// matching XAML text block, and the fallback passed to LocalizedStrings.Get.
    /// </summary>
    internal const string ShellWindowTitle = "AGT Operator Console";
    internal const string ShellModeLabel = "Review-only beta";
    internal const string ShellProductionLockLabel = "Production locked";
    internal const string ShellBaselineLabel = "WinForms baseline retained";
    internal const string DefaultRouteTag = "run";

    /// <summary>
    /// These are filled either from XAML in InitializeShellFromXaml or by BuildShell; they stay
    /// null when a lookup finds no match, so every later use checks for null.
    /// </summary>
    private ListViewItem? defaultNavigationItem;
    private Grid? shellRootGrid;
    private Border? shellNavigationSurface;
    private Border? shellStatusSurface;
    private TextBlock? shellModeTextBlock;
    private TextBlock? shellProductionLockTextBlock;
    private TextBlock? shellBaselineTextBlock;
    /// <summary>
    /// Set before any selection or navigation happens, so EnsureDefaultRouteInitialized does its
    /// work once even though both the Loaded handler and EnsureVisibleShellReady call it.
    /// </summary>
    private bool defaultRouteInitialized;

    public MainWindow()
    {
        InitializeComponent();
        InitializeShellFromXaml();
    }

    private void InitializeShellFromXaml()
    {
        Title = ShellWindowTitle;
        shellRootGrid = XamlShellRootGrid;
        shellNavigationSurface = XamlShellNavigationSurface;
        shellStatusSurface = XamlShellStatusSurface;
        // The status text blocks are located by comparing their current text to the English
        // labels, so this lookup must run before ApplyLocalizedShellText rewrites that text;
        // otherwise no block would match.
        InitializeShellStatusTextBlocks();
        // The first XAML navigation item whose tag is "run" becomes the default; if none matches,
        // the field stays null and default selection is skipped.
        defaultNavigationItem = ShellNavigation.Items
            .OfType<ListViewItem>()
            .FirstOrDefault(item => item.Tag is string tag && tag.Equals(DefaultRouteTag, StringComparison.Ordinal));
        ApplyLocalizedShellText();
        LocalizationService.ApplyWindow(this);
    }

    internal void EnsureVisibleShellReady()
    {
        // The order matters: content is reattached first so selection and navigation act on the
        // visible grid, and layout is refreshed last so it reflects the page that navigation
        // loaded.
        EnsureShellContentAttached();
        EnsureDefaultRouteInitialized();
        RefreshShellLayout();
    }

    private void EnsureShellContentAttached()
    {
        // Reattaches the grid only when the window's content has been replaced; it does nothing
        // when no grid was captured.
        if (shellRootGrid != null && !ReferenceEquals(Content as Grid, shellRootGrid))
        {
            Content = shellRootGrid;
        }
    }

    private void XamlShellRootGrid_Loaded(object sender, RoutedEventArgs args)
    {
        // The handler unsubscribes first so later Loaded events, for example after the grid is
        // reattached, do not repeat localization and layout work.
        XamlShellRootGrid.Loaded -= XamlShellRootGrid_Loaded;
        EnsureDefaultRouteInitialized();
        RefreshShellLayout();
        ApplyLocalizedShellText();
        // Page content is localized here as well, because a page navigated to before the grid
        // loaded may not have had localization applied to its visual tree yet.
        ApplyLocalizedPageContent();
    }

    private void EnsureDefaultRouteInitialized()
    {
        if (defaultRouteInitialized)
        {
            return;
        }

        defaultRouteInitialized = true;
        // Setting SelectedItem raises SelectionChanged, which can navigate on its own; the frame
        // check below then stops a second navigation to the same route.
        if (defaultNavigationItem != null && !ReferenceEquals(ShellNavigation.SelectedItem as ListViewItem, defaultNavigationItem))
        {
            ShellNavigation.SelectedItem = defaultNavigationItem;
        }

        if (ShellFrame.CurrentSourcePageType == null)
        {
            NavigateTo(DefaultRouteTag);
        }
    }

    private void RefreshShellLayout()
    {
        // Measure and arrange are invalidated and then UpdateLayout runs synchronously, so sizes
        // and positions are current before control returns to the caller, such as a smoke check.
        shellRootGrid?.InvalidateMeasure();
        shellRootGrid?.InvalidateArrange();
        shellRootGrid?.UpdateLayout();
        ShellNavigation.UpdateLayout();
        ShellFrame.UpdateLayout();
    }

    private void InitializeShellStatusTextBlocks()
    {
        // If the status surface does not hold a StackPanel, all three text block fields stay null
        // and the later label checks in RunShellSmokeCheck fail.
        if (XamlShellStatusSurface.Child is not StackPanel statusPanel)
        {
            return;
        }

        shellModeTextBlock = statusPanel.Children
            .OfType<TextBlock>()
            .FirstOrDefault(textBlock => string.Equals(textBlock.Text, ShellModeLabel, StringComparison.Ordinal));
        shellProductionLockTextBlock = statusPanel.Children
            .OfType<TextBlock>()
            .FirstOrDefault(textBlock => string.Equals(textBlock.Text, ShellProductionLockLabel, StringComparison.Ordinal));
        shellBaselineTextBlock = statusPanel.Children
            .OfType<TextBlock>()
            .FirstOrDefault(textBlock => string.Equals(textBlock.Text, ShellBaselineLabel, StringComparison.Ordinal));
    }

    /// <summary>
    /// Builds the same shell in code instead of XAML: a light-themed grid with a 240-pixel
    /// navigation column and a star-sized content column, then attaches it and localizes it. The
    /// colors set here are the ones RunShellSmokeCheck expects.
    /// </summary>
    private void BuildShell()
    {
        Title = ShellWindowTitle;
        var rootGrid = new Grid
        {
            Background = CreateBrush(245, 242, 234),
            RequestedTheme = ElementTheme.Light
        };
        this.shellRootGrid = rootGrid;
        rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
        rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var navigationStack = new StackPanel
        {
            Padding = new Thickness(16, 20, 16, 20),
            Spacing = 16
        };

        var brandStack = new StackPanel { Spacing = 3, Margin = new Thickness(4, 0, 4, 4) };
        brandStack.Children.Add(new TextBlock
        {
            Text = "AGT",
            FontSize = 20,
            FontWeight = FontWeights.SemiBold,
            Foreground = CreateBrush(41, 38, 32)
        });
        brandStack.Children.Add(new TextBlock
        {
            Text = "Operator Console",
            FontSize = 12,
            Foreground = CreateBrush(100, 116, 139)
        });
        navigationStack.Children.Add(brandStack);
        navigationStack.Children.Add(CreateShellStatusPanel());

        // This replaces the navigation list and handler, so the list is populated only after the
        // SelectionChanged subscription; later selections then route through NavigateTo.
        ShellNavigation = new ListView
        {
            Background = CreateBrush(238, 232, 221),
            Padding = new Thickness(0),
            SelectionMode = ListViewSelectionMode.Single
        };
        ShellNavigation.SelectionChanged += ShellNavigation_SelectionChanged;
        PopulateShellNavigationItems();
        navigationStack.Children.Add(ShellNavigation);

        // A one-pixel right border is the only divider between the navigation column (column 0 by
        // default) and the frame in column 1.
        var navigationSurface = new Border
        {
            Background = CreateBrush(238, 232, 221),
            BorderBrush = CreateBrush(215, 204, 188),
            BorderThickness = new Thickness(0, 0, 1, 0),
            Child = navigationStack
        };
        shellNavigationSurface = navigationSurface;
        rootGrid.Children.Add(navigationSurface);

        ShellFrame = new Frame
        {
            Margin = new Thickness(22, 20, 26, 20)
        };
        Grid.SetColumn(ShellFrame, 1);
        rootGrid.Children.Add(ShellFrame);

        Content = rootGrid;
        ApplyLocalizedShellText();
        LocalizationService.ApplyWindow(this);
    }

    /// <summary>
    /// Creates the status text blocks directly, storing them in the same fields
    /// InitializeShellStatusTextBlocks would fill, so localization and the smoke checks work the
    /// same way for either construction path.
    /// </summary>
    private Border CreateShellStatusPanel()
    {
        var statusPanel = new StackPanel
        {
            Spacing = 6
        };
        shellModeTextBlock = new TextBlock
        {
            Text = ShellModeLabel,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = CreateBrush(41, 38, 32)
        };
        statusPanel.Children.Add(shellModeTextBlock);

        shellProductionLockTextBlock = CreateShellStatusDetail(ShellProductionLockLabel);
        statusPanel.Children.Add(shellProductionLockTextBlock);

        shellBaselineTextBlock = CreateShellStatusDetail(ShellBaselineLabel);
        statusPanel.Children.Add(shellBaselineTextBlock);

        shellStatusSurface = new Border
        {
            Background = CreateBrush(247, 241, 230),
            BorderBrush = CreateBrush(215, 204, 188),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(12),
            Child = statusPanel
        };

        return shellStatusSurface;
    }

    private void PopulateShellNavigationItems()
    {
        // Clearing also resets the default item, so a route table without a "run" entry leaves no
        // default instead of keeping a stale item from an earlier population.
        ShellNavigation.Items.Clear();
        defaultNavigationItem = null;

        foreach (var route in ShellPageRoutes.All)
        {
            var item = CreateNavigationItem(route);
            ShellNavigation.Items.Add(item);
            // If the route table holds duplicate tags, the last matching route wins for both the
            // dashboard item and the default item.
            if (route.Tag.Equals("dashboard", StringComparison.Ordinal))
            {
                DashboardNavigationItem = item;
            }

            if (route.Tag.Equals(DefaultRouteTag, StringComparison.Ordinal))
            {
                defaultNavigationItem = item;
            }
        }
    }

    private static TextBlock CreateShellStatusDetail(string text)
    {
        return new TextBlock
        {
            Text = text,
            FontSize = 11,
            Foreground = CreateBrush(102, 94, 84)
        };
    }

    private static ListViewItem CreateNavigationItem(ShellPageRoute route)
    {
        return new ListViewItem
        {
            Content = route.DisplayName,
            Tag = route.Tag,
            FontSize = 13,
            Foreground = CreateBrush(41, 38, 32),
            MinHeight = 36,
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 2)
        };
    }

    private static SolidColorBrush CreateBrush(byte red, byte green, byte blue)
    {
        // Alpha is fixed at 255 because IsSolidColor only accepts fully opaque colors.
        return new SolidColorBrush(Color.FromArgb(255, red, green, blue));
    }

    private void ShellNavigation_SelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // A cleared selection (null) or an item without a string tag is ignored, and the frame
        // keeps its current page.
        if (ShellNavigation.SelectedItem is ListViewItem item && item.Tag is string tag)
        {
            NavigateTo(tag);
        }
    }

    /// <summary>
    /// Runs 21 checks. Each one adds to the count, and each failure adds its message; the result
    /// carries the count and, when anything failed, the messages joined with "; ".
    /// </summary>
    internal WinUISmokeSurfaceResult RunShellSmokeCheck()
    {
        // Attachment and default routing run first so the checks see the shell as it would look
        // when shown, not a state from before Loaded.
        EnsureShellContentAttached();
        EnsureDefaultRouteInitialized();
        var failures = new List<string>();
        var checks = 0;

        Check(string.Equals(Title, ShellWindowTitle, StringComparison.Ordinal), "Shell title is not AGT Operator Console.", failures, ref checks);
        Check(ReferenceEquals(Content as Grid, shellRootGrid), "Shell root grid is not attached to the window content.", failures, ref checks);
        Check(shellRootGrid != null, "Shell root grid was not created.", failures, ref checks);
        Check(IsSolidColor(shellRootGrid?.Background, 245, 242, 234), "Shell root background is not the MUJI warm neutral operator console color.", failures, ref checks);
        Check(shellRootGrid?.ColumnDefinitions.Count == 2, "Shell root layout does not keep the navigation and content columns.", failures, ref checks);
        Check(shellNavigationSurface != null, "Shell navigation surface was not created.", failures, ref checks);
        Check(IsSolidColor(shellNavigationSurface?.Background, 238, 232, 221), "Shell navigation surface is not the MUJI paper navigation color.", failures, ref checks);
        Check(shellStatusSurface != null, "Shell status surface was not created.", failures, ref checks);
        Check(IsSolidColor(shellStatusSurface?.Background, 247, 241, 230), "Shell status surface is not the MUJI raised review panel color.", failures, ref checks);
        // These compare against the English labels, so the checks pass only when the status text
        // has not been replaced by a different localized string.
        Check(string.Equals(shellModeTextBlock?.Text, ShellModeLabel, StringComparison.Ordinal), "Shell status does not show review-only beta mode.", failures, ref checks);
        Check(string.Equals(shellProductionLockTextBlock?.Text, ShellProductionLockLabel, StringComparison.Ordinal), "Shell status does not show production lock.", failures, ref checks);
        Check(string.Equals(shellBaselineTextBlock?.Text, ShellBaselineLabel, StringComparison.Ordinal), "Shell status does not show WinForms baseline retention.", failures, ref checks);
        Check(ShellNavigation.SelectionMode == ListViewSelectionMode.Single, "Shell navigation is not single-select.", failures, ref checks);
        Check(ShellNavigation.Items.Count == ShellPageRoutes.All.Count, "Shell navigation route count does not match the route table.", failures, ref checks);
        Check(ShellPageRoutes.All.Count > 0 && ShellPageRoutes.All[0].Tag.Equals(DefaultRouteTag, StringComparison.Ordinal), "Shell route table does not put Run first.", failures, ref checks);
        var defaultTag = defaultNavigationItem?.Tag as string;
        Check(defaultTag != null && defaultTag.Equals(DefaultRouteTag, StringComparison.Ordinal), "Shell default navigation item is not Run.", failures, ref checks);
        var firstItemTag = ShellNavigation.Items.Count > 0 && ShellNavigation.Items[0] is ListViewItem firstItem
            ? firstItem.Tag as string
            : null;
        Check(firstItemTag != null && firstItemTag.Equals(DefaultRouteTag, StringComparison.Ordinal), "Shell navigation does not put Run first.", failures, ref checks);
        // When both sides are null, meaning no default item and no selection, this check passes.
        Check(ShellNavigation.SelectedItem as ListViewItem == defaultNavigationItem, "Shell navigation did not select Run by default.", failures, ref checks);
        Check(ShellFrame.CurrentSourcePageType == typeof(DradeRen.WinUI.Pages.RunPage), "Shell did not open on the Run operator console by default.", failures, ref checks);
        var dashboardLabel = DashboardNavigationItem?.Content as string;
        Check(dashboardLabel != null && dashboardLabel.Equals("Status", StringComparison.Ordinal), "Dashboard route was not demoted to Status review surface.", failures, ref checks);
        Check(ShellFrame.Margin.Left == 22 && ShellFrame.Margin.Top == 20 && ShellFrame.Margin.Right == 26 && ShellFrame.Margin.Bottom == 20, "Shell content margin changed from the MUJI operator console layout.", failures, ref checks);

        return failures.Count == 0
            ? new WinUISmokeSurfaceResult(true, checks, null)
            : new WinUISmokeSurfaceResult(false, checks, string.Join("; ", failures));
    }

    private static void Check(bool passed, string failure, List<string> failures, ref int checks)
    {
        // Every call counts, pass or fail, so the reported count is the number of checks
        // attempted.
        checks++;
        if (!passed)
        {
            failures.Add(failure);
        }
    }

    private static bool IsSolidColor(Microsoft.UI.Xaml.Media.Brush? brush, byte red, byte green, byte blue)
    {
        // A null brush, or any brush other than SolidColorBrush, fails the pattern match and
        // returns false; for example, a brush of 245,242,234 at alpha 254 also returns false.
        return brush is SolidColorBrush solidBrush &&
               solidBrush.Color.A == 255 &&
               solidBrush.Color.R == red &&
               solidBrush.Color.G == green &&
               solidBrush.Color.B == blue;
    }

    /// <summary>
    /// Navigates to each route in table order and records one step per route, so the frame ends on
    /// the last route instead of the default one.
    /// </summary>
    internal IReadOnlyList<WinUINavigationSmokeStep> RunNavigationSmokeTest()
    {
        EnsureDefaultRouteInitialized();
        var steps = new List<WinUINavigationSmokeStep>();
        foreach (var route in ShellPageRoutes.All)
        {
            var navigationReturned = NavigateTo(route.Tag);
            var currentPageType = ShellFrame.CurrentSourcePageType;
            var surfaceResult = RunSurfaceSmokeTest();
            // Navigation passes only if NavigateTo returned true and the frame reports the route's
            // page type. The step passes only if the page surface check also passed.
            var passed = navigationReturned &&
                         currentPageType == route.PageType;
            var checksPassed = passed && surfaceResult.Passed;
            // When navigation fails, the navigation message replaces any surface failure. For
            // example, if navigation passes but the surface check returns "X missing", the step's
            // failure is "X missing" and checksPassed is false.
            var failure = passed
                ? surfaceResult.Failure
                : "Navigation did not reach the expected page.";
            steps.Add(new WinUINavigationSmokeStep(
                route.Tag,
                route.PageType.Name,
                currentPageType?.Name ?? string.Empty,
                checksPassed,
                failure,
                surfaceResult.CheckCount,
                surfaceResult.Passed,
                surfaceResult.Failure,
                surfaceResult.EvidenceTags));
        }

        return steps;
    }

    internal bool NavigateTo(string tag)
    {
        // Unknown tags return false without touching the frame.
        if (!ShellPageRoutes.TryGetPageType(tag, out var pageType))
        {
            return false;
        }

        // When the target page is already shown, the frame does not navigate again, so no new page
        // instance is created; localization is still re-applied and the call reports success.
        if (ShellFrame.CurrentSourcePageType == pageType)
        {
            ApplyLocalizedPageContent();
            return true;
        }

        var navigated = ShellFrame.Navigate(pageType);
        if (navigated)
        {
            ApplyLocalizedPageContent();
        }

        // Success also requires the frame to report the requested page type afterward, not just a
        // true result from Navigate.
        return navigated && ShellFrame.CurrentSourcePageType == pageType;
    }

    private void ApplyLocalizedShellText()
    {
        // When localization is disabled, the English constants and route display names stay as
        // they are.
        if (!LanguageSelector.IsLocalizationEnabled)
        {
            return;
        }

        Title = LocalizedStrings.Get("MainWindow.Title", ShellWindowTitle);

        if (shellModeTextBlock != null)
        {
            shellModeTextBlock.Text = LocalizedStrings.Get("Shell.Status.Mode", ShellModeLabel);
        }

        if (shellProductionLockTextBlock != null)
        {
            shellProductionLockTextBlock.Text = LocalizedStrings.Get(
                "Shell.Status.ProductionLocked",
                ShellProductionLockLabel);
        }

        if (shellBaselineTextBlock != null)
        {
            shellBaselineTextBlock.Text = LocalizedStrings.Get(
                "Shell.Status.BaselineRetained",
                ShellBaselineLabel);
        }

        foreach (var item in ShellNavigation.Items.OfType<ListViewItem>())
        {
            // The current Content becomes the fallback, so an item that has already been localized
            // keeps its localized text when a key is missing. For example, tag "run" looks up
            // "ShellNavigation.run.Content".
            if (item.Tag is not string routeTag || item.Content is not string fallback)
            {
                continue;
            }

            item.Content = LocalizedStrings.Get("ShellNavigation." + routeTag + ".Content", fallback);
        }
    }

    private void ApplyLocalizedPageContent()
    {
        // Nothing happens while the frame holds no page, such as before the first navigation.
        if (ShellFrame.Content is DependencyObject currentPage)
        {
            LocalizationService.Apply(currentPage);
        }
    }

    /// <summary>
    /// Dispatches by the concrete page type to that page's own smoke check; the first type that
    /// matches decides the result.
    /// </summary>
    private WinUISmokeSurfaceResult RunSurfaceSmokeTest()
    {
        if (ShellFrame.Content is DradeRen.WinUI.Pages.DashboardPage dashboardPage)
        {
            return dashboardPage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.RunPage runPage)
        {
            return runPage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.LineFriendsPage lineFriendsPage)
        {
            return lineFriendsPage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.DREditPage drEditPage)
        {
            return drEditPage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.RobotSettingsPage robotSettingsPage)
        {
            return robotSettingsPage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.ScreenSettingsPage screenSettingsPage)
        {
            return screenSettingsPage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.MigrationEvidencePage evidencePage)
        {
            return evidencePage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.LicensePage licensePage)
        {
            return licensePage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.DiagnosticsPage diagnosticsPage)
        {
            return diagnosticsPage.RunSmokeSurfaceCheck();
        }

        if (ShellFrame.Content is DradeRen.WinUI.Pages.HelpPage helpPage)
        {
            return helpPage.RunSmokeSurfaceCheck();
        }

        // A page type with no dedicated check counts as a pass with zero checks, so it never fails
        // a navigation step on surface grounds.
        return new WinUISmokeSurfaceResult(true, 0, null);
    }
}
