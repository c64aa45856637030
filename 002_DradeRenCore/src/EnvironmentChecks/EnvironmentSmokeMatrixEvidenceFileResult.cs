namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// Result of saving or loading the environment smoke matrix evidence files: the paths, the byte
/// count and the evaluated evidence. StopReason explains a failure.
/// </summary>
public sealed class EnvironmentSmokeMatrixEvidenceFileResult
{
    public EnvironmentSmokeMatrixEvidenceFileResult(
        bool isSuccess,
        string directoryPath,
        string matrixPath,
        string summaryPath,
        string message,
        string stopReason,
        string evidenceId,
        long bytesWritten,
        bool createdDirectory,
        EnvironmentSmokeMatrixEvidence? evidence)
    {
        IsSuccess = isSuccess;
        DirectoryPath = directoryPath ?? string.Empty;
        MatrixPath = matrixPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        BytesWritten = bytesWritten;
        CreatedDirectory = createdDirectory;
        Evidence = evidence;
    }

    public bool IsSuccess { get; }

    public string DirectoryPath { get; }

    public string MatrixPath { get; }

    public string SummaryPath { get; }

    public string Message { get; }

    public string StopReason { get; }

    public string EvidenceId { get; }

    public long BytesWritten { get; }

    /// <summary>
    /// True only when the save had to create the evidence directory.
    /// </summary>
    public bool CreatedDirectory { get; }

    public EnvironmentSmokeMatrixEvidence? Evidence { get; }
}
