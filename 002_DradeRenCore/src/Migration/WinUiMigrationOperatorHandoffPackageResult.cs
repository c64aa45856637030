/*
 * Immutable result for an operator handoff package: it reports whether the package succeeded,
 * where its directory, summary and review files are, how many bytes were written, which upstream
 * evidence parts were ready, and their evidence IDs. The primary constructor copies each argument
 * into a get-only property. Null strings become empty strings and a null file list becomes an
 * empty array, so readers never need null checks.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationOperatorHandoffPackageResult(
    bool isSuccess,
    bool createdDirectory,
    string directoryPath,
    string summaryPath,
    string reviewPath,
    long bytesWritten,
    bool handoffReady,
    bool fieldEvidencePlanBundleReady,
    bool fieldAcceptancePackageReady,
    bool fieldEvidenceImportAuditReady,
    bool cutoverMasterGateEvidenceReady,
    bool productionWritesDisabled,
    bool realInputDisabled,
    bool productionCutoverCommandDisabled,
    bool futureGuardedProductionCutoverImplementationRequired,
    string fieldEvidencePlanEvidenceId,
    string fieldAcceptancePackageEvidenceId,
    string fieldEvidenceImportAuditEvidenceId,
    string cutoverMasterGateEvidenceId,
    string evidenceId,
    string message,
    string stopReason,
    IReadOnlyList<string>? includedFiles = null)
{
    public bool IsSuccess { get; } = isSuccess;

    public bool CreatedDirectory { get; } = createdDirectory;

    public string DirectoryPath { get; } = directoryPath ?? string.Empty;

    public string SummaryPath { get; } = summaryPath ?? string.Empty;

    public string ReviewPath { get; } = reviewPath ?? string.Empty;

    /// <summary>
    /// Negative byte counts are clamped to zero: -5 becomes 0, while 1024 stays 1024.
    /// </summary>
    public long BytesWritten { get; } = Math.Max(0, bytesWritten);

    public bool HandoffReady { get; } = handoffReady;

    public bool FieldEvidencePlanBundleReady { get; } = fieldEvidencePlanBundleReady;

    public bool FieldAcceptancePackageReady { get; } = fieldAcceptancePackageReady;

    public bool FieldEvidenceImportAuditReady { get; } = fieldEvidenceImportAuditReady;

    public bool CutoverMasterGateEvidenceReady { get; } = cutoverMasterGateEvidenceReady;

    public bool ProductionWritesDisabled { get; } = productionWritesDisabled;

    public bool RealInputDisabled { get; } = realInputDisabled;

    public bool ProductionCutoverCommandDisabled { get; } = productionCutoverCommandDisabled;

    public bool FutureGuardedProductionCutoverImplementationRequired { get; } = futureGuardedProductionCutoverImplementationRequired;

    public string FieldEvidencePlanEvidenceId { get; } = fieldEvidencePlanEvidenceId ?? string.Empty;

    public string FieldAcceptancePackageEvidenceId { get; } = fieldAcceptancePackageEvidenceId ?? string.Empty;

    public string FieldEvidenceImportAuditEvidenceId { get; } = fieldEvidenceImportAuditEvidenceId ?? string.Empty;

    public string CutoverMasterGateEvidenceId { get; } = cutoverMasterGateEvidenceId ?? string.Empty;

    public string EvidenceId { get; } = evidenceId ?? string.Empty;

    public string Message { get; } = message ?? string.Empty;

    public string StopReason { get; } = stopReason ?? string.Empty;

    /// <summary>
    /// When includedFiles is omitted or null, this is an empty array rather than null.
    /// </summary>
    public IReadOnlyList<string> IncludedFiles { get; } = includedFiles ?? Array.Empty<string>();
}
