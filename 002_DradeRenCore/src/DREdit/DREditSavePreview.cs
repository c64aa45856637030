/*
 * Immutable data for a DREdit save preview. It holds per-byte diff entries and a summary: paths,
 * evidence ids, byte counts, difference offsets, required safeguards and save-command state. The
 * constructors clamp negative numbers, and summary properties such as the total and HasChanges are
 * computed from the stored counts.
 */
namespace DradeRen.Core.DREdit;

/// <summary>
/// One byte position in a save diff. The Has flags tell a missing byte apart from a zero byte, for
/// example on a position that exists on only one side.
/// </summary>
public sealed class DREditSaveDiffEntry
{
    public DREditSaveDiffEntry(
        long offset,
        byte originalByte,
        byte proposedByte,
        bool hasOriginalByte = true,
        bool hasProposedByte = true)
    {
        // A negative offset is stored as 0.
        Offset = Math.Max(0, offset);
        OriginalByte = originalByte;
        ProposedByte = proposedByte;
        HasOriginalByte = hasOriginalByte;
        HasProposedByte = hasProposedByte;
    }

    public long Offset { get; }

    public byte OriginalByte { get; }

    public byte ProposedByte { get; }

    public bool HasOriginalByte { get; }

    public bool HasProposedByte { get; }

    /// <summary>
    /// Shows two uppercase hex digits regardless of culture, such as 10 as "0A". An absent byte
    /// shows as "--".
    /// </summary>
    public string OriginalHex => HasOriginalByte ? OriginalByte.ToString("X2", System.Globalization.CultureInfo.InvariantCulture) : "--";

    public string ProposedHex => HasProposedByte ? ProposedByte.ToString("X2", System.Globalization.CultureInfo.InvariantCulture) : "--";
}

/// <summary>
/// Summary of a proposed save. Counts are clamped to zero or more, and both difference offsets use
/// -1 for any negative input.
/// </summary>
public sealed class DREditSavePreview
{
    public DREditSavePreview(
        bool isSuccess,
        string message,
        string? originalSourcePath,
        string? destinationPath,
        string? backupPath,
        string? originalEvidenceId,
        string? proposedEvidenceId,
        long originalByteCount,
        long proposedByteCount,
        int changedByteCount,
        int addedByteCount,
        int removedByteCount,
        long firstDifferenceOffset,
        long lastDifferenceOffset,
        bool backupRequired,
        bool diffPreviewRequired,
        bool manualConfirmationRequired,
        bool saveCommandEnabled,
        string? manualConfirmationPhrase,
        string? evidenceId,
        string? stopReason,
        IReadOnlyList<DREditSaveDiffEntry>? diffPreviewEntries = null)
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        OriginalSourcePath = originalSourcePath ?? string.Empty;
        DestinationPath = destinationPath ?? string.Empty;
        BackupPath = backupPath ?? string.Empty;
        OriginalEvidenceId = originalEvidenceId ?? string.Empty;
        ProposedEvidenceId = proposedEvidenceId ?? string.Empty;
        OriginalByteCount = Math.Max(0, originalByteCount);
        ProposedByteCount = Math.Max(0, proposedByteCount);
        ChangedByteCount = Math.Max(0, changedByteCount);
        AddedByteCount = Math.Max(0, addedByteCount);
        RemovedByteCount = Math.Max(0, removedByteCount);
        // Any negative offset, such as -7, collapses to -1, so callers only need to test for one
        // value.
        FirstDifferenceOffset = firstDifferenceOffset < 0 ? -1 : firstDifferenceOffset;
        LastDifferenceOffset = lastDifferenceOffset < 0 ? -1 : lastDifferenceOffset;
        BackupRequired = backupRequired;
        DiffPreviewRequired = diffPreviewRequired;
        ManualConfirmationRequired = manualConfirmationRequired;
        SaveCommandEnabled = saveCommandEnabled;
        ManualConfirmationPhrase = manualConfirmationPhrase ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        // The entries are copied into a new array, and null becomes empty. The constructor does
        // not tie them to the count properties.
        DiffPreviewEntries = diffPreviewEntries?.ToArray() ?? Array.Empty<DREditSaveDiffEntry>();
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public string OriginalSourcePath { get; }

    public string DestinationPath { get; }

    public string BackupPath { get; }

    public string OriginalEvidenceId { get; }

    public string ProposedEvidenceId { get; }

    public long OriginalByteCount { get; }

    public long ProposedByteCount { get; }

    public int ChangedByteCount { get; }

    public int AddedByteCount { get; }

    public int RemovedByteCount { get; }

    /// <summary>
    /// For example, 3 changed, 2 added and 1 removed give 6.
    /// </summary>
    public int TotalDifferenceCount => ChangedByteCount + AddedByteCount + RemovedByteCount;

    public long FirstDifferenceOffset { get; }

    public long LastDifferenceOffset { get; }

    /// <summary>
    /// Comes from the stored counts only, not from DiffPreviewEntries. A preview with empty entries
    /// can still report changes.
    /// </summary>
    public bool HasChanges => TotalDifferenceCount > 0;

    public bool BackupRequired { get; }

    public bool DiffPreviewRequired { get; }

    public bool ManualConfirmationRequired { get; }

    public bool SaveCommandEnabled { get; }

    public string ManualConfirmationPhrase { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public IReadOnlyList<DREditSaveDiffEntry> DiffPreviewEntries { get; }

    /// <summary>
    /// Counts the stored entries, which can differ from TotalDifferenceCount.
    /// </summary>
    public int DiffPreviewEntryCount => DiffPreviewEntries.Count;
}
