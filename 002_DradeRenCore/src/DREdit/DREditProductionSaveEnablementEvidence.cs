/*
 * Holds an immutable snapshot of the evidence behind a production-save decision. It links the ids
 * of the representative sample, mutation parity, controlled dry-run, controlled write and rollback
 * rehearsal evidence, and keeps pass flags for each stage. No decision logic runs here: the
 * constructor only normalizes inputs, and every value is exposed through get-only properties.
 */
namespace DradeRen.Core.DREdit;

public sealed class DREditProductionSaveEnablementEvidence
{
    /// <summary>
    /// String arguments that are null become empty strings and negative counts are clamped to zero,
    /// while every boolean is stored exactly as given. The constructor does not check that
    /// CanEnableProductionSave agrees with the individual stage flags.
    /// </summary>
    public DREditProductionSaveEnablementEvidence(
        bool canEnableProductionSave,
        bool winUiSaveCommandMustRemainDisabledUntilCutover,
        string message,
        string representativeSampleEvidenceId,
        string mutationParityEvidenceId,
        string controlledSaveDryRunEvidenceId,
        string controlledSaveWriteEvidenceId,
        string rollbackRehearsalEvidenceId,
        int representativeSamplesPassed,
        int representativeSampleFailures,
        bool mutationParityPassed,
        bool savePreviewPassed,
        bool savePreviewHasChanges,
        bool savePreviewRequiresManualConfirmation,
        bool savePreviewCommandDisabled,
        bool controlledDryRunPassed,
        bool controlledDryRunNoWrite,
        bool controlledWriteRehearsalPassed,
        bool controlledWriteCreatedBackup,
        bool controlledWriteUpdatedDestination,
        bool controlledWriteUpdatedLastGood,
        bool rollbackRehearsalPassed,
        bool rollbackBackupMatchesOriginal,
        bool rollbackDestinationMatchesSaved,
        bool rollbackLastGoodMatchesSaved,
        string evidenceId,
        string stopReason)
    {
        CanEnableProductionSave = canEnableProductionSave;
        // This flag is stored independently of CanEnableProductionSave, so the two can both be
        // true at once.
        WinUiSaveCommandMustRemainDisabledUntilCutover = winUiSaveCommandMustRemainDisabledUntilCutover;
        Message = message ?? string.Empty;
        RepresentativeSampleEvidenceId = representativeSampleEvidenceId ?? string.Empty;
        MutationParityEvidenceId = mutationParityEvidenceId ?? string.Empty;
        ControlledSaveDryRunEvidenceId = controlledSaveDryRunEvidenceId ?? string.Empty;
        ControlledSaveWriteEvidenceId = controlledSaveWriteEvidenceId ?? string.Empty;
        RollbackRehearsalEvidenceId = rollbackRehearsalEvidenceId ?? string.Empty;
        // For example, -3 passed in becomes 0, so these counts are never negative.
        RepresentativeSamplesPassed = Math.Max(0, representativeSamplesPassed);
        RepresentativeSampleFailures = Math.Max(0, representativeSampleFailures);
        MutationParityPassed = mutationParityPassed;
        SavePreviewPassed = savePreviewPassed;
        SavePreviewHasChanges = savePreviewHasChanges;
        SavePreviewRequiresManualConfirmation = savePreviewRequiresManualConfirmation;
        SavePreviewCommandDisabled = savePreviewCommandDisabled;
        ControlledDryRunPassed = controlledDryRunPassed;
        ControlledDryRunNoWrite = controlledDryRunNoWrite;
        ControlledWriteRehearsalPassed = controlledWriteRehearsalPassed;
        ControlledWriteCreatedBackup = controlledWriteCreatedBackup;
        ControlledWriteUpdatedDestination = controlledWriteUpdatedDestination;
        ControlledWriteUpdatedLastGood = controlledWriteUpdatedLastGood;
        RollbackRehearsalPassed = rollbackRehearsalPassed;
        RollbackBackupMatchesOriginal = rollbackBackupMatchesOriginal;
        RollbackDestinationMatchesSaved = rollbackDestinationMatchesSaved;
        RollbackLastGoodMatchesSaved = rollbackLastGoodMatchesSaved;
        // A null evidence id or stop reason becomes an empty string, which keeps later ordinal
        // comparisons free of null checks.
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    /// <summary>
    /// This is the caller's verdict as given, not something derived from the other flags.
    /// </summary>
    public bool CanEnableProductionSave { get; }

    public bool WinUiSaveCommandMustRemainDisabledUntilCutover { get; }

    public string Message { get; }

    public string RepresentativeSampleEvidenceId { get; }

    public string MutationParityEvidenceId { get; }

    public string ControlledSaveDryRunEvidenceId { get; }

    public string ControlledSaveWriteEvidenceId { get; }

    public string RollbackRehearsalEvidenceId { get; }

    /// <summary>
    /// Always zero or more, because of the clamp in the constructor.
    /// </summary>
    public int RepresentativeSamplesPassed { get; }

    public int RepresentativeSampleFailures { get; }

    public bool MutationParityPassed { get; }

    public bool SavePreviewPassed { get; }

    public bool SavePreviewHasChanges { get; }

    public bool SavePreviewRequiresManualConfirmation { get; }

    public bool SavePreviewCommandDisabled { get; }

    public bool ControlledDryRunPassed { get; }

    public bool ControlledDryRunNoWrite { get; }

    public bool ControlledWriteRehearsalPassed { get; }

    public bool ControlledWriteCreatedBackup { get; }

    public bool ControlledWriteUpdatedDestination { get; }

    public bool ControlledWriteUpdatedLastGood { get; }

    public bool RollbackRehearsalPassed { get; }

    public bool RollbackBackupMatchesOriginal { get; }

    public bool RollbackDestinationMatchesSaved { get; }

    public bool RollbackLastGoodMatchesSaved { get; }

    /// <summary>
    /// Never null, and empty only when the caller supplied null or an empty string.
    /// </summary>
    public string EvidenceId { get; }

    /// <summary>
    /// Never null, and the constructor itself does not tie an empty value to success.
    /// </summary>
    public string StopReason { get; }
}
