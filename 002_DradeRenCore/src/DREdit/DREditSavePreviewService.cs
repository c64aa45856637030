/*
 * Builds a read-only preview of saving edited DREdit sample bytes, without writing anything.
 * BuildPreview snapshots the original bytes from the evidence and the proposed bytes, then
 * computes a positional byte diff. It also derives a destination path and a timestamped backup
 * path, and runs a fixed series of checks. On success it rebuilds evidence from the proposed bytes
 * through the injected sample evidence service. Every outcome, failed or not, passes through
 * CreatePreview, which attaches a SHA-256-derived preview id and the manual confirmation phrase.
 * The file also defines request and result carriers for slot mutations, which copy their byte
 * lists and normalize nulls and negative counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit;

public sealed class DREditSavePreviewService : IDREditSavePreviewService
{
    /// <summary>
    /// Attached to every preview built here, success or failure, through CreatePreview.
    /// </summary>
    public const string ManualConfirmationPhrase = "SAVE DREDIT SAMPLE";
    /// <summary>
    /// Caps only the per-byte entries shown in a preview; the changed, added and removed counts and
    /// the offsets still cover every difference.
    /// </summary>
    private const int MaxPreviewEntryCount = 12;
    /// <summary>
    /// Stripped from a source path to derive the destination, so a preview built from a ".lastgood"
    /// copy targets the same path without that suffix.
    /// </summary>
    private const string LastGoodSuffix = ".lastgood";
    /// <summary>
    /// Used only to validate the proposed bytes by building evidence from them.
    /// </summary>
    private readonly IDREditSampleEvidenceService sampleEvidenceService;

    /// <summary>
    /// Wires in the default evidence service; the other constructor lets callers supply their own.
    /// </summary>
    public DREditSavePreviewService()
        : this(new DREditSampleEvidenceService())
    {
    }

    public DREditSavePreviewService(IDREditSampleEvidenceService sampleEvidenceService)
    {
        this.sampleEvidenceService = sampleEvidenceService ?? throw new ArgumentNullException(nameof(sampleEvidenceService));
    }

    /// <summary>
    /// Checks run in this order: missing evidence, failed evidence, blank source path, empty
    /// original bytes, blank destination, invalid proposed bytes. Apart from the null-evidence
    /// case, the diff and paths are computed first, so failure previews still report them. A null
    /// proposedBytes compares the original with itself, so a valid sample yields success with no
    /// changes.
    /// </summary>
    public DREditSavePreview BuildPreview(
        DREditSampleEvidence evidence,
        IReadOnlyList<byte>? proposedBytes = null,
        DateTimeOffset? timestamp = null,
        string destinationPath = "")
    {
        if (evidence is null)
        {
            return CreatePreview(
                isSuccess: false,
                message: "DREdit sample evidence is required before a save preview can be built.",
                originalSourcePath: string.Empty,
                destinationPath: string.Empty,
                backupPath: string.Empty,
                originalEvidenceId: string.Empty,
                proposedEvidenceId: string.Empty,
                diff: DiffSummary.Empty,
                stopReason: "dredit-save-preview-evidence-missing");
        }

        // Both inputs are copied into arrays, so later changes to the caller's lists cannot alter
        // the diff or the bytes validated below.
        byte[] originalBytes = evidence.SourceBytes.ToArray();
        byte[]? proposedBytesSnapshot = proposedBytes is null ? null : proposedBytes.ToArray();
        // With no proposal, a copy of the original is used, so the diff is empty and the success
        // stop reason becomes "no-changes".
        byte[] effectiveProposedBytes = proposedBytesSnapshot ?? originalBytes.ToArray();
        DiffSummary diff = BuildDiffSummary(originalBytes, effectiveProposedBytes);
        string originalSourcePath = evidence.SourcePath;
        // A blank destination is derived from the source path; a non-blank one is used as given,
        // even if it differs from the source.
        string resolvedDestinationPath = string.IsNullOrWhiteSpace(destinationPath)
            ? ResolveDestinationPath(originalSourcePath)
            : destinationPath;
        // Passing a fixed timestamp keeps the backup path, and with it the hashed preview id,
        // reproducible; otherwise the current local time is used.
        string backupPath = BuildBackupPath(resolvedDestinationPath, timestamp ?? DateTimeOffset.Now);

        // A failed input evidence keeps its own message and stop reason; the generic reason is
        // used only when the evidence gave none.
        if (!evidence.IsSuccess)
        {
            return CreatePreview(
                isSuccess: false,
                message: evidence.Message,
                originalSourcePath: originalSourcePath,
                destinationPath: resolvedDestinationPath,
                backupPath: backupPath,
                originalEvidenceId: evidence.EvidenceId,
                proposedEvidenceId: string.Empty,
                diff: diff,
                stopReason: string.IsNullOrWhiteSpace(evidence.StopReason)
                    ? "dredit-save-preview-evidence-unavailable"
                    : evidence.StopReason);
        }

        // The source path is required even when an explicit destination was passed.
        if (string.IsNullOrWhiteSpace(originalSourcePath))
        {
            return CreatePreview(
                isSuccess: false,
                message: "DREdit save preview needs a source path so a backup path can be prepared.",
                originalSourcePath: originalSourcePath,
                destinationPath: resolvedDestinationPath,
                backupPath: backupPath,
                originalEvidenceId: evidence.EvidenceId,
                proposedEvidenceId: string.Empty,
                diff: diff,
                stopReason: "dredit-save-preview-source-missing");
        }

        if (originalBytes.Length == 0)
        {
            return CreatePreview(
                isSuccess: false,
                message: "DREdit save preview needs the original sample bytes before it can compare changes.",
                originalSourcePath: originalSourcePath,
                destinationPath: resolvedDestinationPath,
                backupPath: backupPath,
                originalEvidenceId: evidence.EvidenceId,
                proposedEvidenceId: string.Empty,
                diff: diff,
                stopReason: "dredit-save-preview-source-bytes-missing");
        }

        // Reachable when the source path is only the suffix, for example ".lastgood", which
        // resolves to an empty destination.
        if (string.IsNullOrWhiteSpace(resolvedDestinationPath))
        {
            return CreatePreview(
                isSuccess: false,
                message: "DREdit save preview needs a destination path.",
                originalSourcePath: originalSourcePath,
                destinationPath: resolvedDestinationPath,
                backupPath: backupPath,
                originalEvidenceId: evidence.EvidenceId,
                proposedEvidenceId: string.Empty,
                diff: diff,
                stopReason: "dredit-save-preview-destination-missing");
        }

        // The proposed bytes go through the same evidence builder as the original, labelled with
        // the destination path.
        DREditSampleEvidence proposedEvidence = sampleEvidenceService.BuildEvidenceFromBytes(
            effectiveProposedBytes,
            sourcePath: resolvedDestinationPath,
            usedLastGood: false);

        if (!proposedEvidence.IsSuccess)
        {
            return CreatePreview(
                isSuccess: false,
                message: $"Proposed DREdit sample bytes are invalid: {proposedEvidence.Message}",
                originalSourcePath: originalSourcePath,
                destinationPath: resolvedDestinationPath,
                backupPath: backupPath,
                originalEvidenceId: evidence.EvidenceId,
                proposedEvidenceId: proposedEvidence.EvidenceId,
                diff: diff,
                stopReason: "dredit-save-preview-proposed-invalid");
        }

        // A successful preview with changes still ends with a stop reason asking for manual
        // confirmation; only an unchanged proposal gets the "no-changes" reason.
        string stopReason = diff.HasChanges
            ? "dredit-save-preview-manual-confirm-required"
            : "dredit-save-preview-no-changes";

        return CreatePreview(
            isSuccess: true,
            message: BuildSuccessMessage(diff),
            originalSourcePath: originalSourcePath,
            destinationPath: resolvedDestinationPath,
            backupPath: backupPath,
            originalEvidenceId: evidence.EvidenceId,
            proposedEvidenceId: proposedEvidence.EvidenceId,
            diff: diff,
            stopReason: stopReason);
    }

    /// <summary>
    /// Single constructor path for all previews: flattens the diff into the preview's fields and
    /// sets the same fixed flags and confirmation phrase on every result.
    /// </summary>
    private static DREditSavePreview CreatePreview(
        bool isSuccess,
        string message,
        string originalSourcePath,
        string destinationPath,
        string backupPath,
        string originalEvidenceId,
        string proposedEvidenceId,
        DiffSummary diff,
        string stopReason)
    {
        // The id hashes every field except the message and the preview entries, so two previews
        // with equal paths, evidence ids, counts, offsets and stop reason share an id.
        string previewId = CreateEvidenceId(
            isSuccess,
            originalSourcePath,
            destinationPath,
            backupPath,
            originalEvidenceId,
            proposedEvidenceId,
            diff,
            stopReason);

        return new DREditSavePreview(
            isSuccess,
            message,
            originalSourcePath,
            destinationPath,
            backupPath,
            originalEvidenceId,
            proposedEvidenceId,
            diff.OriginalByteCount,
            diff.ProposedByteCount,
            diff.ChangedByteCount,
            diff.AddedByteCount,
            diff.RemovedByteCount,
            diff.FirstDifferenceOffset,
            diff.LastDifferenceOffset,
            true,
            true,
            true,
            false,
            ManualConfirmationPhrase,
            previewId,
            stopReason,
            diff.PreviewEntries);
    }

    private static string BuildSuccessMessage(DiffSummary diff)
    {
        // Counts are formatted with the invariant culture, so the message text does not vary with
        // the current locale.
        return diff.HasChanges
            ? $"DREdit save preview is ready: {diff.ChangedByteCount.ToString(CultureInfo.InvariantCulture)} changed, {diff.AddedByteCount.ToString(CultureInfo.InvariantCulture)} added, {diff.RemovedByteCount.ToString(CultureInfo.InvariantCulture)} removed byte(s). Save remains disabled until manual confirmation and write execution are implemented."
            : "DREdit save preview is ready. No binary changes were detected. Save remains disabled until manual confirmation and write execution are implemented.";
    }

    /// <summary>
    /// Case-insensitive, so both "data.bin.lastgood" and "data.bin.LASTGOOD" become "data.bin"; a
    /// null path becomes an empty string.
    /// </summary>
    private static string ResolveDestinationPath(string sourcePath)
    {
        string value = sourcePath ?? string.Empty;

        return value.EndsWith(LastGoodSuffix, StringComparison.OrdinalIgnoreCase)
            ? value[..^LastGoodSuffix.Length]
            : value;
    }

    /// <summary>
    /// Appends ".bak." and the timestamp as yyyyMMdd-HHmmss in the timestamp's own offset, so
    /// "data.bin" gains an 8-digit date, a dash and a 6-digit 24-hour time; a blank destination
    /// gives an empty backup path.
    /// </summary>
    private static string BuildBackupPath(string destinationPath, DateTimeOffset timestamp)
    {
        if (string.IsNullOrWhiteSpace(destinationPath))
        {
            return string.Empty;
        }

        return destinationPath + ".bak." + timestamp.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Compares byte by byte at equal offsets with no alignment, so an insertion shifts later bytes
    /// and counts them as changed. Example: original [1,2,3] and proposed [1,9,3,4] give one
    /// changed byte at offset 1 and one added byte at offset 3. First offset is 1, last is 3, and
    /// there are two entries.
    /// </summary>
    private static DiffSummary BuildDiffSummary(byte[] originalBytes, byte[] proposedBytes)
    {
        byte[] original = originalBytes ?? Array.Empty<byte>();
        byte[] proposed = proposedBytes ?? Array.Empty<byte>();

        List<DREditSaveDiffEntry> previewEntries = new();
        int changedByteCount = 0;
        long firstDifferenceOffset = -1L;
        long lastDifferenceOffset = -1L;

        int sharedLength = Math.Min(original.Length, proposed.Length);
        int index = 0;
        for (; index < sharedLength; index++)
        {
            byte originalByte = original[index];
            byte proposedByte = proposed[index];
            if (originalByte == proposedByte)
            {
                continue;
            }

            changedByteCount++;
            // Offsets arrive in ascending order, so the first offset is set once and the last
            // follows each new difference.
            MarkDifference(index, ref firstDifferenceOffset, ref lastDifferenceOffset);
            AddPreviewEntry(previewEntries, new DREditSaveDiffEntry(
                offset: index,
                originalByte: originalByte,
                proposedByte: proposedByte,
                hasOriginalByte: true,
                hasProposedByte: true));
        }

        int addedByteCount = 0;
        int removedByteCount = 0;
        // At most one branch runs: a proposal is either longer (added bytes) or shorter (removed
        // bytes) than the original, never both.
        if (proposed.Length > original.Length)
        {
            addedByteCount = proposed.Length - original.Length;
            // Added bytes have no original value, so OriginalByte is 0 with HasOriginalByte
            // false. Read the presence flags rather than the 0 value.
            for (int offset = original.Length; offset < proposed.Length; offset++)
            {
                MarkDifference(offset, ref firstDifferenceOffset, ref lastDifferenceOffset);
                AddPreviewEntry(previewEntries, new DREditSaveDiffEntry(
                    offset: offset,
                    originalByte: 0,
                    proposedByte: proposed[offset],
                    hasOriginalByte: false,
                    hasProposedByte: true));
            }
        }
        else if (original.Length > proposed.Length)
        {
            removedByteCount = original.Length - proposed.Length;
            // Removed bytes have no proposed value, so ProposedByte is 0 with HasProposedByte
            // false.
            for (int offset = proposed.Length; offset < original.Length; offset++)
            {
                MarkDifference(offset, ref firstDifferenceOffset, ref lastDifferenceOffset);
                AddPreviewEntry(previewEntries, new DREditSaveDiffEntry(
                    offset: offset,
                    originalByte: original[offset],
                    proposedByte: 0,
                    hasOriginalByte: true,
                    hasProposedByte: false));
            }
        }

        return new DiffSummary(
            originalByteCount: original.Length,
            proposedByteCount: proposed.Length,
            changedByteCount: changedByteCount,
            addedByteCount: addedByteCount,
            removedByteCount: removedByteCount,
            firstDifferenceOffset: firstDifferenceOffset,
            lastDifferenceOffset: lastDifferenceOffset,
            previewEntries: previewEntries);
    }

    /// <summary>
    /// Entries past the cap are dropped, so the preview keeps the lowest-offset differences:
    /// changed bytes first, then any tail of added or removed bytes.
    /// </summary>
    private static void AddPreviewEntry(ICollection<DREditSaveDiffEntry> entries, DREditSaveDiffEntry entry)
    {
        if (entries.Count < MaxPreviewEntryCount)
        {
            entries.Add(entry);
        }
    }

    /// <summary>
    /// A negative first offset means no difference has been seen yet; -1 stays as the "none" value
    /// when the inputs match.
    /// </summary>
    private static void MarkDifference(long offset, ref long firstDifferenceOffset, ref long lastDifferenceOffset)
    {
        if (firstDifferenceOffset < 0)
        {
            firstDifferenceOffset = offset;
        }

        lastDifferenceOffset = offset;
    }

    /// <summary>
    /// Joins the fields with "|" into a seed, hashes its UTF-8 bytes with SHA-256 and keeps the
    /// first 8 hash bytes. The result is "dredit-save-preview-" followed by 16 lowercase hex
    /// characters, so equal inputs always give the same id.
    /// </summary>
    private static string CreateEvidenceId(
        bool isSuccess,
        string originalSourcePath,
        string destinationPath,
        string backupPath,
        string originalEvidenceId,
        string proposedEvidenceId,
        DiffSummary diff,
        string stopReason)
    {
        string seed = string.Join(
            "|",
            isSuccess ? "success" : "failure",
            originalSourcePath ?? string.Empty,
            destinationPath ?? string.Empty,
            backupPath ?? string.Empty,
            originalEvidenceId ?? string.Empty,
            proposedEvidenceId ?? string.Empty,
            diff.OriginalByteCount.ToString(CultureInfo.InvariantCulture),
            diff.ProposedByteCount.ToString(CultureInfo.InvariantCulture),
            diff.ChangedByteCount.ToString(CultureInfo.InvariantCulture),
            diff.AddedByteCount.ToString(CultureInfo.InvariantCulture),
            diff.RemovedByteCount.ToString(CultureInfo.InvariantCulture),
            diff.FirstDifferenceOffset.ToString(CultureInfo.InvariantCulture),
            diff.LastDifferenceOffset.ToString(CultureInfo.InvariantCulture),
            stopReason ?? string.Empty);

        using SHA256 sha256 = SHA256.Create();
        byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(seed));
        StringBuilder builder = new();
        // Eight bytes at two hex digits each give a 16-character suffix.
        for (int index = 0; index < hashBytes.Length && index < 8; index++)
        {
            builder.Append(hashBytes[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return $"dredit-save-preview-{builder}";
    }

    /// <summary>
    /// Immutable diff result: negative counts are clamped to 0, any negative offset becomes -1, and
    /// the preview entries are copied into a new array.
    /// </summary>
    private sealed class DiffSummary
    {
        public DiffSummary(
            long originalByteCount,
            long proposedByteCount,
            int changedByteCount,
            int addedByteCount,
            int removedByteCount,
            long firstDifferenceOffset,
            long lastDifferenceOffset,
            IReadOnlyList<DREditSaveDiffEntry> previewEntries)
        {
            OriginalByteCount = Math.Max(0L, originalByteCount);
            ProposedByteCount = Math.Max(0L, proposedByteCount);
            ChangedByteCount = Math.Max(0, changedByteCount);
            AddedByteCount = Math.Max(0, addedByteCount);
            RemovedByteCount = Math.Max(0, removedByteCount);
            FirstDifferenceOffset = firstDifferenceOffset < 0 ? -1L : firstDifferenceOffset;
            LastDifferenceOffset = lastDifferenceOffset < 0 ? -1L : lastDifferenceOffset;
            PreviewEntries = (previewEntries ?? Array.Empty<DREditSaveDiffEntry>()).ToArray();
        }

        /// <summary>
        /// Used for the preview returned when no evidence was supplied, where nothing could be
        /// compared.
        /// </summary>
        public static readonly DiffSummary Empty = new(
            originalByteCount: 0,
            proposedByteCount: 0,
            changedByteCount: 0,
            addedByteCount: 0,
            removedByteCount: 0,
            firstDifferenceOffset: -1,
            lastDifferenceOffset: -1,
            previewEntries: Array.Empty<DREditSaveDiffEntry>());

        public long OriginalByteCount { get; }

        public long ProposedByteCount { get; }

        public int ChangedByteCount { get; }

        public int AddedByteCount { get; }

        public int RemovedByteCount { get; }

        /// <summary>
        /// HasChanges is true when any byte was changed, added or removed.
        /// </summary>
        public int TotalDifferenceCount => ChangedByteCount + AddedByteCount + RemovedByteCount;

        public bool HasChanges => TotalDifferenceCount > 0;

        public long FirstDifferenceOffset { get; }

        public long LastDifferenceOffset { get; }

        public IReadOnlyList<DREditSaveDiffEntry> PreviewEntries { get; }
    }
}

/// <summary>
/// Carries one slot edit: the source evidence, the group and slot ids, the operation, a fill colour
/// and raw RGB import data with its size.
/// </summary>
public sealed class DREditSlotMutationRequest
{
    public DREditSlotMutationRequest(
        DREditSampleEvidence evidence,
        int groupId,
        int slotId,
        DREditSlotMutationOperation operation,
        byte fillRed = 0,
        byte fillGreen = 0,
        byte fillBlue = 0,
        IReadOnlyList<byte>? importRgbBytes = null,
        int importWidth = 0,
        int importHeight = 0)
    {
        // The evidence is stored as given; this constructor does not reject null.
        Evidence = evidence;
        GroupId = groupId;
        SlotId = slotId;
        Operation = operation;
        FillRed = fillRed;
        FillGreen = fillGreen;
        FillBlue = fillBlue;
        // Copied so later changes to the caller's list do not reach the request; null becomes an
        // empty list.
        ImportRgbBytes = (importRgbBytes ?? Array.Empty<byte>()).ToArray();
        // Negative import dimensions are clamped to 0.
        ImportWidth = Math.Max(0, importWidth);
        ImportHeight = Math.Max(0, importHeight);
    }

    public DREditSampleEvidence Evidence { get; }

    public int GroupId { get; }

    public int SlotId { get; }

    public DREditSlotMutationOperation Operation { get; }

    public byte FillRed { get; }

    public byte FillGreen { get; }

    public byte FillBlue { get; }

    public IReadOnlyList<byte> ImportRgbBytes { get; }

    public int ImportWidth { get; }

    public int ImportHeight { get; }
}

/// <summary>
/// Outcome of a slot mutation: null strings become empty, negative byte counts are clamped to 0,
/// and the proposed bytes are kept for a later save preview.
/// </summary>
public sealed class DREditSlotMutationResult
{
    public DREditSlotMutationResult(
        bool isSuccess,
        string message,
        int groupId,
        string groupName,
        int slotId,
        string slotName,
        DREditSlotMutationOperation operation,
        long originalByteCount,
        long proposedByteCount,
        int changedByteCount,
        string originalEvidenceId,
        string proposedEvidenceId,
        string evidenceId,
        string stopReason,
        IReadOnlyList<byte>? proposedBytes = null)
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        GroupId = groupId;
        GroupName = groupName ?? string.Empty;
        SlotId = slotId;
        SlotName = slotName ?? string.Empty;
        Operation = operation;
        OriginalByteCount = Math.Max(0L, originalByteCount);
        ProposedByteCount = Math.Max(0L, proposedByteCount);
        ChangedByteCount = Math.Max(0, changedByteCount);
        OriginalEvidenceId = originalEvidenceId ?? string.Empty;
        ProposedEvidenceId = proposedEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        // Copied into a new array; a null input gives an empty list rather than null.
        ProposedBytes = (proposedBytes ?? Array.Empty<byte>()).ToArray();
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public int GroupId { get; }

    public string GroupName { get; }

    public int SlotId { get; }

    public string SlotName { get; }

    public DREditSlotMutationOperation Operation { get; }

    public long OriginalByteCount { get; }

    public long ProposedByteCount { get; }

    public int ChangedByteCount { get; }

    public string OriginalEvidenceId { get; }

    public string ProposedEvidenceId { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public IReadOnlyList<byte> ProposedBytes { get; }
}
