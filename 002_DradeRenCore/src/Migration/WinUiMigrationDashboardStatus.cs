/*
 * Holds an immutable snapshot of a WinUI migration dashboard: the title, phase and next action,
 * six safety flags, evidence lists, planning checklist counts, and readiness summaries for
 * operator evidence, the mainline, the final audit and formal cutover. The constructor does all
 * the work; it copies every list and replaces null optional text with empty strings. Only the
 * first twelve arguments are required; the rest default to empty, zero or false. No state is
 * shared and calls need no order, because every property is get-only and the single derived
 * property reads only stored flags.
 */
using System.Collections.Generic;

namespace DradeRen.Core.Migration;

/// <summary>
/// The class defines no Equals override, so two instances built from the same arguments still
/// compare unequal.
/// </summary>
public sealed class WinUiMigrationDashboardStatus
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WinUiMigrationDashboardStatus"/> class.
    /// </summary>
    /// <param name="statusTitle">The display title for this value.</param>
    /// <param name="currentPhase">The value to store in <see cref="CurrentPhase"/>.</param>
    /// <param name="nextAction">The value to store in <see cref="NextAction"/>.</param>
    /// <param name="winFormsBaselinePreserved">The value to store in <see cref="WinFormsBaselinePreserved"/>.</param>
    /// <param name="winUiBetaOnly">The value to store in <see cref="WinUiBetaOnly"/>.</param>
    /// <param name="coreServicesAvailable">The value to store in <see cref="CoreServicesAvailable"/>.</param>
    /// <param name="productionWritesDisabled">The value to store in <see cref="ProductionWritesDisabled"/>.</param>
    /// <param name="realInputDisabled">The value to store in <see cref="RealInputDisabled"/>.</param>
    /// <param name="productionCutoverCommandDisabled">The value to store in <see cref="ProductionCutoverCommandDisabled"/>.</param>
    /// <param name="requiresOperatorMachineEvidence">The value to store in <see cref="RequiresOperatorMachineEvidence"/>.</param>
    /// <param name="pendingEvidenceItems">The list of items to evaluate or store.</param>
    /// <param name="completedEvidenceAreas">The list of items to evaluate or store.</param>
    public WinUiMigrationDashboardStatus(
        string statusTitle,
        string currentPhase,
        string nextAction,
        bool winFormsBaselinePreserved,
        bool winUiBetaOnly,
        bool coreServicesAvailable,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool requiresOperatorMachineEvidence,
        IReadOnlyList<string> pendingEvidenceItems,
        IReadOnlyList<string> completedEvidenceAreas,
        string operatorMachineEvidenceSummary = "",
        IReadOnlyList<string>? operatorMachineEvidenceStatusItems = null,
        bool operatorMachineEvidenceReady = false,
        string gate2StrictValidationSummary = "",
        string planningProgressSummary = "",
        int planningProgressPercent = 0,
        int planningChecklistCompletedItems = 0,
        int planningChecklistTotalItems = 0,
        string mainlineReadinessSummary = "",
        bool mainlineReadinessReady = false,
        string finalAuditSummary = "",
        IReadOnlyList<string>? finalAuditStatusItems = null,
        bool finalAuditEvidenceLoaded = false,
        bool finalAuditReady = false,
        IReadOnlyList<string>? formalCutoverBlockerItems = null,
        string formalCutoverReadinessSummary = "",
        int formalCutoverClearedBlockerCount = 0,
        int formalCutoverTotalBlockerCount = 0,
        bool formalCutoverReady = false)
    {
        // The first three strings are stored exactly as passed, so a null title, phase or next
        // action stays null. Only the optional summary strings further down are turned into empty
        // strings.
        StatusTitle = statusTitle;
        CurrentPhase = currentPhase;
        NextAction = nextAction;
        WinFormsBaselinePreserved = winFormsBaselinePreserved;
        WinUiBetaOnly = winUiBetaOnly;
        CoreServicesAvailable = coreServicesAvailable;
        ProductionWritesDisabled = productionWritesDisabled;
        RealInputDisabled = realInputDisabled;
        ProductionCutoverCommandDisabled = productionCutoverCommandDisabled;
        RequiresOperatorMachineEvidence = requiresOperatorMachineEvidence;
        // Each list is copied into a new List and wrapped read-only, so the caller's list can
        // change after construction without affecting this snapshot. A null argument becomes an
        // empty list, even though this parameter is declared non-nullable.
        PendingEvidenceItems = new List<string>(pendingEvidenceItems ?? [])
            .AsReadOnly();
        CompletedEvidenceAreas = new List<string>(completedEvidenceAreas ?? [])
            .AsReadOnly();
        // Turning null into string.Empty lets readers of the summary properties display or
        // concatenate them without a null check.
        OperatorMachineEvidenceSummary = operatorMachineEvidenceSummary ?? string.Empty;
        OperatorMachineEvidenceStatusItems = new List<string>(operatorMachineEvidenceStatusItems ?? [])
            .AsReadOnly();
        OperatorMachineEvidenceReady = operatorMachineEvidenceReady;
        Gate2StrictValidationSummary = gate2StrictValidationSummary ?? string.Empty;
        PlanningProgressSummary = planningProgressSummary ?? string.Empty;
        // The three progress numbers are stored unchanged. The percent is not clamped to 0–100 and
        // is not computed from the checklist counts. For example, 7 completed of 10 total with a
        // percent of 0 is kept as given.
        PlanningProgressPercent = planningProgressPercent;
        PlanningChecklistCompletedItems = planningChecklistCompletedItems;
        PlanningChecklistTotalItems = planningChecklistTotalItems;
        MainlineReadinessSummary = mainlineReadinessSummary ?? string.Empty;
        MainlineReadinessReady = mainlineReadinessReady;
        FinalAuditSummary = finalAuditSummary ?? string.Empty;
        FinalAuditStatusItems = new List<string>(finalAuditStatusItems ?? [])
            .AsReadOnly();
        FinalAuditEvidenceLoaded = finalAuditEvidenceLoaded;
        FinalAuditReady = finalAuditReady;
        FormalCutoverBlockerItems = new List<string>(formalCutoverBlockerItems ?? [])
            .AsReadOnly();
        FormalCutoverReadinessSummary = formalCutoverReadinessSummary ?? string.Empty;
        // The cleared and total blocker counts, the blocker list and FormalCutoverReady are stored
        // independently. Nothing derives one from another, so 3 of 5 cleared with
        // FormalCutoverReady true is accepted as is.
        FormalCutoverClearedBlockerCount = formalCutoverClearedBlockerCount;
        FormalCutoverTotalBlockerCount = formalCutoverTotalBlockerCount;
        FormalCutoverReady = formalCutoverReady;
    }

    public string StatusTitle { get; }

    public string CurrentPhase { get; }

    public string NextAction { get; }

    /// <summary>
    /// This flag and the five after it are the only inputs to IsSafeForBetaReview. If any one of
    /// the six is false, that property is false.
    /// </summary>
    public bool WinFormsBaselinePreserved { get; }

    public bool WinUiBetaOnly { get; }

    public bool CoreServicesAvailable { get; }

    public bool ProductionWritesDisabled { get; }

    public bool RealInputDisabled { get; }

    public bool ProductionCutoverCommandDisabled { get; }

    /// <summary>
    /// This flag does not take part in IsSafeForBetaReview, and neither do the readiness flags
    /// below. If the six safety flags are true, IsSafeForBetaReview is still true when evidence is
    /// required and OperatorMachineEvidenceReady is false.
    /// </summary>
    public bool RequiresOperatorMachineEvidence { get; }

    /// <summary>
    /// The list properties return read-only wrappers over private copies, so consumers cannot add
    /// or remove items through them.
    /// </summary>
    public IReadOnlyList<string> PendingEvidenceItems { get; }

    public IReadOnlyList<string> CompletedEvidenceAreas { get; }

    public string OperatorMachineEvidenceSummary { get; }

    public IReadOnlyList<string> OperatorMachineEvidenceStatusItems { get; }

    public bool OperatorMachineEvidenceReady { get; }

    public string Gate2StrictValidationSummary { get; }

    public string PlanningProgressSummary { get; }

    public int PlanningProgressPercent { get; }

    public int PlanningChecklistCompletedItems { get; }

    public int PlanningChecklistTotalItems { get; }

    public string MainlineReadinessSummary { get; }

    public bool MainlineReadinessReady { get; }

    public string FinalAuditSummary { get; }

    public IReadOnlyList<string> FinalAuditStatusItems { get; }

    public bool FinalAuditEvidenceLoaded { get; }

    public bool FinalAuditReady { get; }

    public IReadOnlyList<string> FormalCutoverBlockerItems { get; }

    public string FormalCutoverReadinessSummary { get; }

    public int FormalCutoverClearedBlockerCount { get; }

    public int FormalCutoverTotalBlockerCount { get; }

    /// <summary>
    /// FormalCutoverReady is not included in IsSafeForBetaReview, so a status can count as safe for
    /// beta review while cutover blockers remain.
    /// </summary>
    public bool FormalCutoverReady { get; }

    /// <summary>Gets a value indicating whether every safety condition for a beta review holds.</summary>
    public bool IsSafeForBetaReview =>
        WinFormsBaselinePreserved &&
        WinUiBetaOnly &&
        CoreServicesAvailable &&
        ProductionWritesDisabled &&
        RealInputDisabled &&
        ProductionCutoverCommandDisabled;
}
