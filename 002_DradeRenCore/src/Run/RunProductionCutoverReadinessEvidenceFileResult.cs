/*
 * Reports the outcome of writing production cut-over evidence to disk: success, whether a
 * directory was created, the written paths, the byte count, and the evidence with its ID, message
 * and stop reason. Unlike the evidence class, the constructor stores strings and the evidence
 * exactly as passed, so any of them can be null.
 */
namespace DradeRen.Core.Run;

public sealed class RunProductionCutoverReadinessEvidenceFileResult
{
    public RunProductionCutoverReadinessEvidenceFileResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        RunProductionCutoverReadinessEvidence evidence,
        string evidenceId,
        string message,
        string stopReason)
    {
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath;
        SummaryPath = summaryPath;
        ReviewPath = reviewPath;
        // A long byte count, so totals above the int range are held without overflow.
        BytesWritten = bytesWritten;
        Evidence = evidence;
        EvidenceId = evidenceId;
        Message = message;
        StopReason = stopReason;
    }

    public bool IsSuccess { get; }
    public bool CreatedDirectory { get; }
    public string DirectoryPath { get; }
    public string SummaryPath { get; }
    public string ReviewPath { get; }
    public long BytesWritten { get; }
    public RunProductionCutoverReadinessEvidence Evidence { get; }
    public string EvidenceId { get; }
    public string Message { get; }
    public string StopReason { get; }
}
