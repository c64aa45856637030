/*
 * Turns an existing window snapshot and the virtual desktop bounds into a read-only review record.
 * Evaluate takes the snapshot's primary target and asks the injected provider for desktop bounds,
 * falling back to empty bounds on a null result or an exception. It then computes the readiness
 * flags and takes the first failed check as the stop reason. Review is allowed only when that
 * reason is blank. Summary lines and a hashed evidence ID are built from the same values. The
 * returned record always has the start command, real input and the guarded adapter fixed to
 * disabled.
 */
using System.Globalization;
using DradeRen.Core.Automation;
using DradeRen.Core.Windows;

namespace DradeRen.Core.Run;

/// <summary>
/// Testing Run 視窗邊界 evidence service。
/// 把現成的 window snapshot 與 virtual desktop bounds 轉成可
/// review 的 run-window-bounds-evidence。
/// 只讀 review；本服務不送任何滑鼠或鍵盤輸入、
/// 不切換焦點、不移動視窗。
/// Run 固定不啟用（isRunEnabled 為 false）。
/// </summary>
public sealed class RunWindowBoundsEvidenceService : IRunWindowBoundsEvidenceService
{
    /// <summary>
    /// Passed to RunEvidenceIdHash.Create as the start of each evidence ID. The stop reason strings
    /// begin with the same text.
    /// </summary>
    private const string EvidenceIdPrefix = "run-window-bounds-evidence-";
    /// <summary>
    /// The only state the service keeps between calls. Every other helper is static and works only
    /// on its arguments.
    /// </summary>
    private readonly IDesktopBoundsProvider desktopBoundsProvider;

    /// <summary>
    /// Defaults to reading the desktop bounds through Win32DesktopBoundsProvider.
    /// </summary>
    public RunWindowBoundsEvidenceService()
        : this(new Win32DesktopBoundsProvider())
    {
    }

    /// <summary>
    /// The provider is not null-checked here. A null provider makes GetDesktopBounds throw inside
    /// its try block, which returns AutomationBounds.Empty.
    /// </summary>
    public RunWindowBoundsEvidenceService(IDesktopBoundsProvider desktopBoundsProvider)
    {
        this.desktopBoundsProvider = desktopBoundsProvider;
    }

    public RunWindowBoundsEvidence Evaluate(RunWindowBoundsEvidenceRequest request)
    {
        // Only a null request throws. A null snapshot, target or bounds is instead turned into a
        // stop reason.
        ArgumentNullException.ThrowIfNull(request);

        WindowTargetSnapshot? windowSnapshot = request.WindowSnapshot;
        WindowTarget? primaryTarget = windowSnapshot?.PrimaryTarget;
        AutomationBounds desktopBounds = GetDesktopBounds();
        // With no snapshot or no primary target, the window bounds fall back to
        // AutomationBounds.Empty.
        AutomationBounds windowBounds = primaryTarget?.Bounds ?? AutomationBounds.Empty;

        // A null snapshot gives false here. This flag only feeds the summary and the record and is
        // not a stop condition, so a snapshot with IsSuccess false but a target with valid bounds
        // can still be reviewed.
        bool windowSnapshotReady = windowSnapshot?.IsSuccess == true;
        bool desktopBoundsReady = desktopBounds.IsValid;
        bool windowBoundsReady = windowBounds.IsValid;
        // Short-circuits, so Contains runs only when both bounds are valid.
        bool windowBoundsInsideDesktop = desktopBoundsReady
            && windowBoundsReady
            && desktopBounds.Contains(windowBounds);

        string stopReason = ResolveStopReason(
            windowSnapshot,
            primaryTarget,
            desktopBoundsReady,
            windowBoundsReady,
            windowBoundsInsideDesktop);
        bool canReview = string.IsNullOrWhiteSpace(stopReason);
        IReadOnlyList<string> summaryLines = BuildSummaryLines(
            canReview,
            windowSnapshotReady,
            windowSnapshot?.EvidenceId ?? string.Empty,
            desktopBoundsReady,
            desktopBounds,
            windowBoundsReady,
            windowBounds,
            windowBoundsInsideDesktop,
            stopReason);
        // Every input field, both bounds, the outcome and the summary text all go into the ID
        // seed, so changing any summary wording also changes the ID.
        string evidenceId = CreateEvidenceId(
            windowSnapshot?.Query,
            primaryTarget?.Title,
            primaryTarget?.ProcessName,
            primaryTarget?.ClassName,
            windowBounds,
            desktopBounds,
            canReview,
            stopReason,
            summaryLines);
        string message = canReview
            ? "Operator-machine window bounds evidence is ready for review. No window activation, mouse, or keyboard input was sent."
            : $"Operator-machine window bounds evidence is blocked: {stopReason}.";

        // These three guard values are literals and never depend on the request.
        return new RunWindowBoundsEvidence(
            canReview,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            guardedWin32AdapterMustRemainDisabled: true,
            windowSnapshotReady,
            desktopBoundsReady,
            windowBoundsReady,
            windowBoundsInsideDesktop,
            windowSnapshot?.Query ?? string.Empty,
            primaryTarget?.Title ?? string.Empty,
            primaryTarget?.ProcessName ?? string.Empty,
            primaryTarget?.ClassName ?? string.Empty,
            windowSnapshot?.EvidenceId ?? string.Empty,
            windowBounds,
            desktopBounds,
            summaryLines,
            message,
            evidenceId,
            stopReason);
    }

    private AutomationBounds GetDesktopBounds()
    {
        try
        {
            // A null return and any exception both yield AutomationBounds.Empty, so a provider
            // failure never escapes Evaluate.
            return desktopBoundsProvider.GetVirtualDesktopBounds() ?? AutomationBounds.Empty;
        }
        catch
        {
            return AutomationBounds.Empty;
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure wins. For example, a null snapshot reports
    /// window-snapshot-missing even when the desktop bounds are also unavailable.
    /// </summary>
    private static string ResolveStopReason(
        WindowTargetSnapshot? snapshot,
        WindowTarget? target,
        bool desktopBoundsReady,
        bool windowBoundsReady,
        bool windowBoundsInsideDesktop)
    {
        if (snapshot is null)
        {
            return "run-window-bounds-evidence-window-snapshot-missing";
        }

        if (target is null)
        {
            return "run-window-bounds-evidence-window-target-missing";
        }

        if (!desktopBoundsReady)
        {
            return "run-window-bounds-evidence-desktop-bounds-unavailable";
        }

        if (!windowBoundsReady)
        {
            return "run-window-bounds-evidence-window-bounds-unavailable";
        }

        if (!windowBoundsInsideDesktop)
        {
            return "run-window-bounds-evidence-window-bounds-outside-desktop";
        }

        // An empty result is the only case in which Evaluate sets canReview to true.
        return string.Empty;
    }

    private static IReadOnlyList<string> BuildSummaryLines(
        bool canReview,
        bool windowSnapshotReady,
        string windowSnapshotEvidenceId,
        bool desktopBoundsReady,
        AutomationBounds desktopBounds,
        bool windowBoundsReady,
        AutomationBounds windowBounds,
        bool windowBoundsInsideDesktop,
        string stopReason)
    {
        // The three Disabled lines are fixed text and are not read from the guard values passed in
        // Evaluate. The bounds are shown using AutomationBounds' own string form.
        return
        [
            $"Window bounds evidence: {(canReview ? "Ready" : "Blocked")}",
            $"Window snapshot: {(windowSnapshotReady ? "Ready" : "Blocked")}",
            $"Window snapshot evidence: {FormatUnknown(windowSnapshotEvidenceId)}",
            $"Desktop bounds: {(desktopBoundsReady ? "Ready" : "Missing")} ({desktopBounds})",
            $"Window bounds: {(windowBoundsReady ? "Ready" : "Missing")} ({windowBounds})",
            $"Window bounds inside desktop: {FormatYesNo(windowBoundsInsideDesktop)}",
            "Start command: Disabled",
            "Real input: Disabled",
            "Guarded Win32 adapter: Disabled",
            $"Stop reason: {FormatUnknown(stopReason)}"
        ];
    }

    private static string CreateEvidenceId(
        string? query,
        string? title,
        string? processName,
        string? className,
        AutomationBounds windowBounds,
        AutomationBounds desktopBounds,
        bool canReview,
        string stopReason,
        IReadOnlyList<string> summaryLines)
    {
        // Fields are joined with '|' and summary lines with ';'. The boolean is formatted with the
        // invariant culture, which gives True or False.
        string seed = string.Join(
            "|",
            query ?? string.Empty,
            title ?? string.Empty,
            processName ?? string.Empty,
            className ?? string.Empty,
            FormatBoundsSeed(windowBounds),
            FormatBoundsSeed(desktopBounds),
            canReview.ToString(CultureInfo.InvariantCulture),
            stopReason ?? string.Empty,
            string.Join(";", summaryLines));
        return RunEvidenceIdHash.Create(EvidenceIdPrefix, seed, 12);
    }

    /// <summary>
    /// Uses the invariant culture so the seed does not depend on the machine's locale. For example,
    /// left 10, top 20, width 800 and height 600 give "10,20,800,600".
    /// </summary>
    private static string FormatBoundsSeed(AutomationBounds bounds)
    {
        return string.Join(
            ",",
            bounds.Left.ToString(CultureInfo.InvariantCulture),
            bounds.Top.ToString(CultureInfo.InvariantCulture),
            bounds.Width.ToString(CultureInfo.InvariantCulture),
            bounds.Height.ToString(CultureInfo.InvariantCulture));
    }

    private static string FormatYesNo(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Null, empty and whitespace-only values are all shown as "(unknown)".
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}
