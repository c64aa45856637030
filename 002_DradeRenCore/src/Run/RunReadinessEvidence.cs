/*
 * Immutable result of a run readiness check. It holds the gate flags, the settings status and
 * path, the linked gate evidence ids, dry-run step and log counts, summary lines, a message, an
 * evidence id and a stop reason. The constructor replaces null strings and a null list with empty
 * values and clamps negative counts to zero, so readers never see null text or a negative count.
 */
namespace DradeRen.Core.Run;

public sealed class RunReadinessEvidence
{
    public RunReadinessEvidence(
        bool isReadyForDryRunReview,
        bool isReadyForPilotReview,
        bool canStartRealExecution,
        bool settingsLoaded,
        bool lineDryRunReady,
        bool lineDryRunStoppedBeforeInput,
        bool captureParityGateReady,
        bool environmentMatrixReady,
        bool operatorReviewedDryRun,
        bool requestRealExecution,
        bool futureInputCutoverRequired,
        string settingsStatus,
        string settingsFilePath,
        string lineCaptureGateEvidenceId,
        string environmentMatrixEvidenceId,
        int dryRunStepCount,
        int dryRunLogEntryCount,
        IReadOnlyList<string> summaryLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        // Flags are stored exactly as passed; nothing here checks, for example, that pilot
        // readiness implies dry-run readiness.
        IsReadyForDryRunReview = isReadyForDryRunReview;
        IsReadyForPilotReview = isReadyForPilotReview;
        // Stored as given, unlike WinUiRealInputMustRemainDisabled, which is not taken from the
        // caller at all.
        CanStartRealExecution = canStartRealExecution;
        SettingsLoaded = settingsLoaded;
        LineDryRunReady = lineDryRunReady;
        LineDryRunStoppedBeforeInput = lineDryRunStoppedBeforeInput;
        CaptureParityGateReady = captureParityGateReady;
        EnvironmentMatrixReady = environmentMatrixReady;
        OperatorReviewedDryRun = operatorReviewedDryRun;
        RequestRealExecution = requestRealExecution;
        FutureInputCutoverRequired = futureInputCutoverRequired;
        SettingsStatus = settingsStatus ?? string.Empty;
        SettingsFilePath = settingsFilePath ?? string.Empty;
        LineCaptureGateEvidenceId = lineCaptureGateEvidenceId ?? string.Empty;
        EnvironmentMatrixEvidenceId = environmentMatrixEvidenceId ?? string.Empty;
        // Negative counts are stored as 0, so -3 becomes 0, while 0 and positive values pass
        // through unchanged.
        DryRunStepCount = Math.Max(0, dryRunStepCount);
        DryRunLogEntryCount = Math.Max(0, dryRunLogEntryCount);
        // A null list becomes an empty array; a non-null list reference is kept as passed.
        SummaryLines = summaryLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsReadyForDryRunReview { get; }

    public bool IsReadyForPilotReview { get; }

    public bool CanStartRealExecution { get; }

    public bool SettingsLoaded { get; }

    public bool LineDryRunReady { get; }

    public bool LineDryRunStoppedBeforeInput { get; }

    public bool CaptureParityGateReady { get; }

    public bool EnvironmentMatrixReady { get; }

    public bool OperatorReviewedDryRun { get; }

    public bool RequestRealExecution { get; }

    public bool FutureInputCutoverRequired { get; }

    public string SettingsStatus { get; }

    public string SettingsFilePath { get; }

    public string LineCaptureGateEvidenceId { get; }

    public string EnvironmentMatrixEvidenceId { get; }

    public int DryRunStepCount { get; }

    public int DryRunLogEntryCount { get; }

    public IReadOnlyList<string> SummaryLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    /// <summary>
    /// Not a constructor argument: every instance reports true, whatever flags it was built with.
    /// </summary>
    public bool WinUiRealInputMustRemainDisabled => true;
}
