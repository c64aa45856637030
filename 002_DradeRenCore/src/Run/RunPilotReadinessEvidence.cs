/*
 * Immutable result records for the WinUI pilot readiness check. RunPilotReadinessEvidence holds
 * every gate flag, the four upstream evidence ids, a derived evidence id and the first blocking
 * reason. RunPilotReadinessEvidenceFileResult describes an attempt to write such evidence to a
 * directory, with summary and review paths, bytes written and the evidence itself. Both types take
 * all values through their constructors and expose get-only properties, so an instance cannot
 * change after creation. Every string argument is normalized from null to empty, so consumers can
 * test for emptiness without null checks.
 */
namespace DradeRen.Core.Run;

public sealed class RunPilotReadinessEvidence
{
    /// <summary>
    /// Fifteen booleans in a row share one type, and RunPilotReadinessService.Evaluate passes most
    /// of them by position, so reordering parameters here would silently swap meanings rather than
    /// fail to compile.
    /// </summary>
    public RunPilotReadinessEvidence(
        bool canEnterPilotReview,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool inputCutoverApproved,
        bool lineCaptureGateReady,
        bool environmentMatrixReady,
        bool rehearsalReady,
        bool rehearsalOnly,
        bool realInputSent,
        bool winFormsBaselineReviewed,
        bool winUiDryRunReviewed,
        bool actionLogReviewed,
        bool rollbackPlanReviewed,
        bool evidenceDifferencesResolved,
        bool operatorConfirmed,
        string message,
        string inputCutoverApprovalEvidenceId,
        string lineCaptureGateEvidenceId,
        string environmentMatrixEvidenceId,
        string rehearsalEvidenceId,
        string evidenceId,
        string stopReason)
    {
        // When built by Evaluate, this is true only when the stop reason is null, empty or
        // whitespace.
        CanEnterPilotReview = canEnterPilotReview;
        // Evaluate always passes false here and true for the next flag, whatever its request
        // contains; the constructor itself stores whatever it is given.
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        InputCutoverApproved = inputCutoverApproved;
        LineCaptureGateReady = lineCaptureGateReady;
        EnvironmentMatrixReady = environmentMatrixReady;
        RehearsalReady = rehearsalReady;
        RehearsalOnly = rehearsalOnly;
        RealInputSent = realInputSent;
        WinFormsBaselineReviewed = winFormsBaselineReviewed;
        WinUiDryRunReviewed = winUiDryRunReviewed;
        ActionLogReviewed = actionLogReviewed;
        RollbackPlanReviewed = rollbackPlanReviewed;
        EvidenceDifferencesResolved = evidenceDifferencesResolved;
        OperatorConfirmed = operatorConfirmed;
        // Null strings become empty here and in the five lines below, so each string property is
        // never null.
        Message = message ?? string.Empty;
        InputCutoverApprovalEvidenceId = inputCutoverApprovalEvidenceId ?? string.Empty;
        LineCaptureGateEvidenceId = lineCaptureGateEvidenceId ?? string.Empty;
        EnvironmentMatrixEvidenceId = environmentMatrixEvidenceId ?? string.Empty;
        RehearsalEvidenceId = rehearsalEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanEnterPilotReview { get; }
    public bool WinUiStartCommandCanExecute { get; }
    public bool WinUiRealInputMustRemainDisabled { get; }
    public bool InputCutoverApproved { get; }
    public bool LineCaptureGateReady { get; }
    public bool EnvironmentMatrixReady { get; }
    public bool RehearsalReady { get; }
    public bool RehearsalOnly { get; }
    public bool RealInputSent { get; }
    public bool WinFormsBaselineReviewed { get; }
    public bool WinUiDryRunReviewed { get; }
    public bool ActionLogReviewed { get; }
    public bool RollbackPlanReviewed { get; }
    public bool EvidenceDifferencesResolved { get; }
    public bool OperatorConfirmed { get; }
    public string Message { get; }
    public string InputCutoverApprovalEvidenceId { get; }
    public string LineCaptureGateEvidenceId { get; }
    public string EnvironmentMatrixEvidenceId { get; }
    public string RehearsalEvidenceId { get; }
    /// <summary>
    /// From Evaluate, this is "run-pilot-readiness-" followed by 16 lowercase hex characters, and
    /// it is computed for blocked results too.
    /// </summary>
    public string EvidenceId { get; }
    /// <summary>
    /// Empty when pilot review can be entered; otherwise it holds one reason code, the first
    /// failing check.
    /// </summary>
    public string StopReason { get; }
}

public sealed class RunPilotReadinessEvidenceFileResult
{
    /// <summary>
    /// The trailing optional parameters let a failed write be reported with only paths, message and
    /// stop reason: the evidence id defaults to empty, bytes to 0, directory creation to false and
    /// the evidence to null.
    /// </summary>
    public RunPilotReadinessEvidenceFileResult(
        bool isSuccess,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason,
        string evidenceId = "",
        long bytesWritten = 0,
        bool createdDirectory = false,
        RunPilotReadinessEvidence? evidence = null)
    {
        IsSuccess = isSuccess;
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        // Negative counts are clamped, so -5 is stored as 0 and BytesWritten is never below zero.
        BytesWritten = Math.Max(0, bytesWritten);
        CreatedDirectory = createdDirectory;
        // Unlike the strings, a null evidence is kept as null, so callers must check it before
        // use.
        Evidence = evidence;
    }

    public bool IsSuccess { get; }
    public string DirectoryPath { get; }
    public string SummaryPath { get; }
    public string ReviewPath { get; }
    public string Message { get; }
    public string StopReason { get; }
    public string EvidenceId { get; }
    public long BytesWritten { get; }
    public bool CreatedDirectory { get; }
    public RunPilotReadinessEvidence? Evidence { get; }
}
