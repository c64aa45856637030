/*
 * Holds the outcome of a production cut-over review as an immutable set of get-only properties
 * filled once by the constructor. Each flag is stored exactly as passed, and nothing here checks
 * that flags agree with each other or with StopReason. Null strings become empty strings and a
 * null checklist becomes an empty array. Readers can therefore use every string and the checklist
 * without null checks.
 */
namespace DradeRen.Core.Run;

/// <summary>
/// Locally aggregates pilot readiness, pilot comparison, line capture, environment, and rehearsal evidence
/// for an operator production cut-over review. This evidence cannot execute UI input or WinUI Start.
/// </summary>
public sealed class RunProductionCutoverReadinessEvidence
{
    /// <summary>
    /// All arguments are positional and many are adjacent bools. Swapping two of them compiles
    /// without error and silently changes the meaning of the stored evidence.
    /// </summary>
    public RunProductionCutoverReadinessEvidence(
        bool canRequestProductionCutoverReview,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool pilotReadinessBundleLoaded,
        bool pilotComparisonBundleLoaded,
        bool pilotReadinessReady,
        bool loadedPilotReadinessReady,
        bool pilotComparisonComplete,
        bool loadedPilotComparisonComplete,
        bool pilotReadinessEvidenceMatches,
        bool pilotComparisonEvidenceMatches,
        bool lineCaptureEvidenceMatches,
        bool environmentEvidenceMatches,
        bool rehearsalEvidenceMatches,
        bool pilotReadinessBundleReviewed,
        bool pilotComparisonBundleReviewed,
        bool productionRollbackReviewed,
        bool operatorConfirmed,
        string pilotReadinessEvidenceId,
        string loadedPilotReadinessEvidenceId,
        string pilotComparisonEvidenceId,
        string loadedPilotComparisonEvidenceId,
        string lineCaptureGateEvidenceId,
        string environmentMatrixEvidenceId,
        string rehearsalEvidenceId,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        CanRequestProductionCutoverReview = canRequestProductionCutoverReview;
        // Stored as given; unlike the pilot readiness service, this constructor does not force the
        // Start flag to false.
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        PilotReadinessBundleLoaded = pilotReadinessBundleLoaded;
        PilotComparisonBundleLoaded = pilotComparisonBundleLoaded;
        PilotReadinessReady = pilotReadinessReady;
        LoadedPilotReadinessReady = loadedPilotReadinessReady;
        PilotComparisonComplete = pilotComparisonComplete;
        LoadedPilotComparisonComplete = loadedPilotComparisonComplete;
        PilotReadinessEvidenceMatches = pilotReadinessEvidenceMatches;
        PilotComparisonEvidenceMatches = pilotComparisonEvidenceMatches;
        LineCaptureEvidenceMatches = lineCaptureEvidenceMatches;
        EnvironmentEvidenceMatches = environmentEvidenceMatches;
        RehearsalEvidenceMatches = rehearsalEvidenceMatches;
        PilotReadinessBundleReviewed = pilotReadinessBundleReviewed;
        PilotComparisonBundleReviewed = pilotComparisonBundleReviewed;
        ProductionRollbackReviewed = productionRollbackReviewed;
        OperatorConfirmed = operatorConfirmed;
        // From here on every string is replaced by an empty string when null, so no string
        // property ever returns null.
        PilotReadinessEvidenceId = pilotReadinessEvidenceId ?? string.Empty;
        LoadedPilotReadinessEvidenceId = loadedPilotReadinessEvidenceId ?? string.Empty;
        PilotComparisonEvidenceId = pilotComparisonEvidenceId ?? string.Empty;
        LoadedPilotComparisonEvidenceId = loadedPilotComparisonEvidenceId ?? string.Empty;
        LineCaptureGateEvidenceId = lineCaptureGateEvidenceId ?? string.Empty;
        EnvironmentMatrixEvidenceId = environmentMatrixEvidenceId ?? string.Empty;
        RehearsalEvidenceId = rehearsalEvidenceId ?? string.Empty;
        // The list reference is kept as given, not copied. When null, the shared empty array is
        // used.
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    /// <summary>
    /// The boolean properties simply mirror the constructor arguments. Computed and loaded pairs,
    /// such as PilotReadinessReady and LoadedPilotReadinessReady, are held independently, and this
    /// type never compares them.
    /// </summary>
    public bool CanRequestProductionCutoverReview { get; }
    public bool WinUiStartCommandCanExecute { get; }
    public bool WinUiRealInputMustRemainDisabled { get; }
    public bool PilotReadinessBundleLoaded { get; }
    public bool PilotComparisonBundleLoaded { get; }
    public bool PilotReadinessReady { get; }
    public bool LoadedPilotReadinessReady { get; }
    public bool PilotComparisonComplete { get; }
    public bool LoadedPilotComparisonComplete { get; }
    public bool PilotReadinessEvidenceMatches { get; }
    public bool PilotComparisonEvidenceMatches { get; }
    public bool LineCaptureEvidenceMatches { get; }
    public bool EnvironmentEvidenceMatches { get; }
    public bool RehearsalEvidenceMatches { get; }
    public bool PilotReadinessBundleReviewed { get; }
    public bool PilotComparisonBundleReviewed { get; }
    public bool ProductionRollbackReviewed { get; }
    public bool OperatorConfirmed { get; }
    /// <summary>
    /// Each ID property is non-null but may be empty. For example, an ID passed as null reads back
    /// as an empty string.
    /// </summary>
    public string PilotReadinessEvidenceId { get; }
    public string LoadedPilotReadinessEvidenceId { get; }
    public string PilotComparisonEvidenceId { get; }
    public string LoadedPilotComparisonEvidenceId { get; }
    public string LineCaptureGateEvidenceId { get; }
    public string EnvironmentMatrixEvidenceId { get; }
    public string RehearsalEvidenceId { get; }
    public IReadOnlyList<string> ChecklistLines { get; }
    public string Message { get; }
    public string EvidenceId { get; }
    public string StopReason { get; }
}
