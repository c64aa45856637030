/*
 * Reports the outcome of writing switch plan evidence files: success, whether the directory had to
 * be created, the directory, summary and review paths, bytes written, the plan, and an evidence
 * id, message and stop reason. All values are fixed at construction.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult
{
    public WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        WinUiMigrationProductionCutoverSwitchPlan plan,
        string evidenceId,
        string message,
        string stopReason)
    {
        // Unlike the plan's constructor, this one does no normalization. Null strings or a null
        // Plan are stored and returned as null.
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath;
        SummaryPath = summaryPath;
        ReviewPath = reviewPath;
        BytesWritten = bytesWritten;
        Plan = plan;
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

    public WinUiMigrationProductionCutoverSwitchPlan Plan { get; }

    public string EvidenceId { get; }

    public string Message { get; }

    public string StopReason { get; }
}
