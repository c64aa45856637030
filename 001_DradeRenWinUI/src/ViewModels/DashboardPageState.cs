/*
 * An immutable record holding every text, list and flag a dashboard page shows: status and phase
 * text, several readiness, safety and audit summaries, item lists for evidence, audit status and
 * cutover blockers, and two flags. The constructor copies its seventeen arguments into like-named
 * init-only properties. Deconstruct hands them back in exactly the same order, so positional
 * construction and positional deconstruction mirror each other. No argument is validated, so nulls
 * pass straight through to the properties.
 */
using System.Collections.Generic;
using DradeRen.Core.Migration;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// Record equality compares each property in turn, but the list properties compare by reference, so
/// two states holding equal items in different list instances are not equal.
/// </summary>
internal sealed record DashboardPageState
{
    /// <summary>
    /// Init-only: after construction this can change only through an object initializer or a `with`
    /// expression, which yields a new record.
    /// </summary>
    public string StatusTitle { get; init; }

    public string CurrentPhase { get; init; }

    public string NextAction { get; init; }

    public string PlanningProgressSummary { get; init; }

    public string MainlineReadinessSummary { get; init; }

    public string SafetySummary { get; init; }

    public string OperatorMachineEvidenceSummary { get; init; }

    /// <summary>
    /// The constructor keeps the list reference it is given, so later changes made through the
    /// caller's own list object show up here.
    /// </summary>
    public IReadOnlyList<string> OperatorMachineEvidenceStatusItems { get; init; }

    public string Gate2StrictValidationSummary { get; init; }

    public string FinalAuditSummary { get; init; }

    public IReadOnlyList<string> FinalAuditStatusItems { get; init; }

    public string FormalCutoverReadinessSummary { get; init; }

    public IReadOnlyList<string> FormalCutoverBlockerItems { get; init; }

    public IReadOnlyList<string> PendingEvidenceItems { get; init; }

    public IReadOnlyList<string> CompletedEvidenceAreas { get; init; }

    /// <summary>
    /// Nothing in this record ties this flag to the summaries or lists; whoever builds the state
    /// must keep them consistent.
    /// </summary>
    public bool IsSafeForBetaReview { get; init; }

    public bool RequiresOperatorMachineEvidence { get; init; }

    /// <summary>
    /// Parameters share the property names exactly, which is what lets callers use named arguments
    /// such as `StatusTitle: ...`.
    /// </summary>
    public DashboardPageState(
        string StatusTitle,
        string CurrentPhase,
        string NextAction,
        string PlanningProgressSummary,
        string MainlineReadinessSummary,
        string SafetySummary,
        string OperatorMachineEvidenceSummary,
        IReadOnlyList<string> OperatorMachineEvidenceStatusItems,
        string Gate2StrictValidationSummary,
        string FinalAuditSummary,
        IReadOnlyList<string> FinalAuditStatusItems,
        string FormalCutoverReadinessSummary,
        IReadOnlyList<string> FormalCutoverBlockerItems,
        IReadOnlyList<string> PendingEvidenceItems,
        IReadOnlyList<string> CompletedEvidenceAreas,
        bool IsSafeForBetaReview,
        bool RequiresOperatorMachineEvidence)
    {
        // `this.` is required because each parameter hides the property of the same name; without
        // it the parameter would be assigned to itself and the property would stay null.
        this.StatusTitle = StatusTitle;
        this.CurrentPhase = CurrentPhase;
        this.NextAction = NextAction;
        this.PlanningProgressSummary = PlanningProgressSummary;
        this.MainlineReadinessSummary = MainlineReadinessSummary;
        this.SafetySummary = SafetySummary;
        this.OperatorMachineEvidenceSummary = OperatorMachineEvidenceSummary;
        this.OperatorMachineEvidenceStatusItems = OperatorMachineEvidenceStatusItems;
        this.Gate2StrictValidationSummary = Gate2StrictValidationSummary;
        this.FinalAuditSummary = FinalAuditSummary;
        this.FinalAuditStatusItems = FinalAuditStatusItems;
        this.FormalCutoverReadinessSummary = FormalCutoverReadinessSummary;
        this.FormalCutoverBlockerItems = FormalCutoverBlockerItems;
        this.PendingEvidenceItems = PendingEvidenceItems;
        this.CompletedEvidenceAreas = CompletedEvidenceAreas;
        this.IsSafeForBetaReview = IsSafeForBetaReview;
        this.RequiresOperatorMachineEvidence = RequiresOperatorMachineEvidence;
    }

    /// <summary>
    /// The out parameters follow the constructor's order, so `var (title, phase, ...) = state`
    /// needs seventeen variables in this order; reordering either member silently swaps values of
    /// the same type.
    /// </summary>
    public void Deconstruct(
        out string StatusTitle,
        out string CurrentPhase,
        out string NextAction,
        out string PlanningProgressSummary,
        out string MainlineReadinessSummary,
        out string SafetySummary,
        out string OperatorMachineEvidenceSummary,
        out IReadOnlyList<string> OperatorMachineEvidenceStatusItems,
        out string Gate2StrictValidationSummary,
        out string FinalAuditSummary,
        out IReadOnlyList<string> FinalAuditStatusItems,
        out string FormalCutoverReadinessSummary,
        out IReadOnlyList<string> FormalCutoverBlockerItems,
        out IReadOnlyList<string> PendingEvidenceItems,
        out IReadOnlyList<string> CompletedEvidenceAreas,
        out bool IsSafeForBetaReview,
        out bool RequiresOperatorMachineEvidence)
    {
        // Here the out parameters hide the properties, so `this.` on the right side is what reads
        // the stored values.
        StatusTitle = this.StatusTitle;
        CurrentPhase = this.CurrentPhase;
        NextAction = this.NextAction;
        PlanningProgressSummary = this.PlanningProgressSummary;
        MainlineReadinessSummary = this.MainlineReadinessSummary;
        SafetySummary = this.SafetySummary;
        OperatorMachineEvidenceSummary = this.OperatorMachineEvidenceSummary;
        OperatorMachineEvidenceStatusItems = this.OperatorMachineEvidenceStatusItems;
        Gate2StrictValidationSummary = this.Gate2StrictValidationSummary;
        FinalAuditSummary = this.FinalAuditSummary;
        FinalAuditStatusItems = this.FinalAuditStatusItems;
        FormalCutoverReadinessSummary = this.FormalCutoverReadinessSummary;
        FormalCutoverBlockerItems = this.FormalCutoverBlockerItems;
        PendingEvidenceItems = this.PendingEvidenceItems;
        CompletedEvidenceAreas = this.CompletedEvidenceAreas;
        IsSafeForBetaReview = this.IsSafeForBetaReview;
        RequiresOperatorMachineEvidence = this.RequiresOperatorMachineEvidence;
    }
}
