/*
 * Reports the outcome of one Save or Load call on the plan files: whether it worked, the directory
 * and file paths, the byte total, and a copy of the plan's items, gate flags, counts, evidence ID
 * and stop reason. Failed results from the service's Failure helper carry false flags, zero
 * counts, no items and an empty evidence ID, so IsSuccess is the field to test first. On a
 * successful Save the plan fields are echoed from the plan passed in; on a successful Load they
 * come from the parsed and cross-checked files.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationFieldEvidenceCollectionPlanFileResult
{
    public WinUiMigrationFieldEvidenceCollectionPlanFileResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem>? items,
        bool canCollectFieldEvidence,
        bool canEnterFieldAcceptance,
        int openItemCount,
        int blockedSafetyItemCount,
        int missingEvidencePathCount,
        int missingEvidenceIdCount,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        bool productionCutoverCommandEnabled,
        string evidenceId,
        string message,
        string stopReason)
    {
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath;
        SummaryPath = summaryPath;
        ReviewPath = reviewPath;
        BytesWritten = bytesWritten;
        // Only Items is null-replaced; the path, message, evidence ID and stop reason strings are
        // stored exactly as passed.
        Items = items ?? Array.Empty<WinUiMigrationFieldEvidenceCollectionPlanItem>();
        CanCollectFieldEvidence = canCollectFieldEvidence;
        CanEnterFieldAcceptance = canEnterFieldAcceptance;
        OpenItemCount = openItemCount;
        BlockedSafetyItemCount = blockedSafetyItemCount;
        MissingEvidencePathCount = missingEvidencePathCount;
        MissingEvidenceIdCount = missingEvidenceIdCount;
        ProductionWritesRemainDisabled = productionWritesRemainDisabled;
        RealInputRemainsDisabled = realInputRemainsDisabled;
        ProductionCutoverCommandEnabled = productionCutoverCommandEnabled;
        EvidenceId = evidenceId;
        Message = message;
        StopReason = stopReason;
    }

    public bool IsSuccess { get; }

    /// <summary>
    /// True only when Save had to create the directory; Load always sets it to false.
    /// </summary>
    public bool CreatedDirectory { get; }

    public string DirectoryPath { get; }

    public string SummaryPath { get; }

    public string ReviewPath { get; }

    /// <summary>
    /// On Load this is the current size of both files on disk, not a count of bytes written during
    /// that call.
    /// </summary>
    public long BytesWritten { get; }

    public IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> Items { get; }

    public bool CanCollectFieldEvidence { get; }

    public bool CanEnterFieldAcceptance { get; }

    public int OpenItemCount { get; }

    public int BlockedSafetyItemCount { get; }

    public int MissingEvidencePathCount { get; }

    public int MissingEvidenceIdCount { get; }

    public bool ProductionWritesRemainDisabled { get; }

    public bool RealInputRemainsDisabled { get; }

    public bool ProductionCutoverCommandEnabled { get; }

    public string EvidenceId { get; }

    /// <summary>
    /// On success this is the service's own fixed message, not the plan's Message, which is written
    /// to the summary file but never returned.
    /// </summary>
    public string Message { get; }

    public string StopReason { get; }
}
