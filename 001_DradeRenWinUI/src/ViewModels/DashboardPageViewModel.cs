/*
 * Turns a migration dashboard status into the state the dashboard page shows. CreateState asks the
 * status service for one status, passes most of its fields through unchanged, and folds six safety
 * flags into one multi-line summary. All summary labels and state words go through
 * LocalizedStrings.
 */
using DradeRen.Core.Migration;
using DradeRen.WinUI.Localization;

namespace DradeRen.WinUI.ViewModels;

internal sealed class DashboardPageViewModel
{
    private readonly IWinUiMigrationDashboardStatusService statusService;

    /// <summary>
    /// Uses the default status service; the internal constructor lets a caller supply another.
    /// </summary>
    public DashboardPageViewModel()
        : this(new WinUiMigrationDashboardStatusService())
    {
    }

    internal DashboardPageViewModel(IWinUiMigrationDashboardStatusService statusService)
    {
        this.statusService = statusService;
    }

    public DashboardPageState CreateState()
    {
        // BuildStatus is called once per CreateState call, so every field comes from the same
        // result.
        var status = statusService.BuildStatus();

        return new DashboardPageState(
            status.StatusTitle,
            status.CurrentPhase,
            status.NextAction,
            status.PlanningProgressSummary,
            status.MainlineReadinessSummary,
            BuildSafetySummary(status),
            status.OperatorMachineEvidenceSummary,
            status.OperatorMachineEvidenceStatusItems,
            status.Gate2StrictValidationSummary,
            status.FinalAuditSummary,
            status.FinalAuditStatusItems,
            status.FormalCutoverReadinessSummary,
            status.FormalCutoverBlockerItems,
            status.PendingEvidenceItems,
            status.CompletedEvidenceAreas,
            status.IsSafeForBetaReview,
            status.RequiresOperatorMachineEvidence);
    }

    private static string BuildSafetySummary(WinUiMigrationDashboardStatus status)
    {
        // Gives six lines joined by newlines, with no trailing newline. For example, when
        // ProductionWritesDisabled is true, the fourth line is "Production writes: Disabled"
        // before translation.
        return string.Join(
            "\n",
            BuildStatusLine("WinForms baseline", FormatState(status.WinFormsBaselinePreserved, "Preserved", "Changed")),
            BuildStatusLine("WinUI package", FormatState(status.WinUiBetaOnly, "Beta only", "Production path")),
            BuildStatusLine("Core services", FormatState(status.CoreServicesAvailable, "Available", "Missing")),
            BuildStatusLine("Production writes", FormatState(status.ProductionWritesDisabled, "Disabled", "Enabled")),
            BuildStatusLine("Real input", FormatState(status.RealInputDisabled, "Disabled", "Enabled")),
            BuildStatusLine("Production cutover command", FormatState(status.ProductionCutoverCommandDisabled, "Disabled", "Enabled")));
    }

    private static string BuildStatusLine(string label, string state)
    {
        // The label is translated here; the state text arrives already translated from
        // FormatState.
        return $"{LocalizedStrings.GetText(label)}: {state}";
    }

    private static string FormatState(bool passed, string passedText, string failedText)
    {
        // Only the chosen text is translated.
        return LocalizedStrings.GetText(passed ? passedText : failedText);
    }
}
