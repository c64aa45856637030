/*
 * Holds the outcome of checking one slot mutation and its save preview as an immutable record. The
 * constructor stores every input, turning null strings into empty ones and raising negative counts
 * to zero, so no property is ever null or negative. The two key lists are copied into new arrays,
 * so later changes to the caller's lists do not show here. Only HasUnexpectedSlotChanges is
 * derived; every other property returns exactly what was passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DradeRen.Core.DREdit;

/// <summary>
/// Read-only parity evidence for a DREdit slot mutation.
/// </summary>
public sealed class DREditMutationParityEvidence
{
    /// <summary>
    /// Takes the identifiers of the evidence records involved, the slot and operation, byte and
    /// slot counts, and boolean check results. Both key lists are optional.
    /// </summary>
    public DREditMutationParityEvidence(
        bool isSuccess,
        string message,
        string originalEvidenceId,
        string mutationEvidenceId,
        string proposedEvidenceId,
        string savePreviewEvidenceId,
        string evidenceId,
        string stopReason,
        int groupId,
        string groupName,
        int slotId,
        string slotName,
        DREditSlotMutationOperation operation,
        long originalByteCount,
        long proposedByteCount,
        int mutationChangedByteCount,
        int savePreviewDifferenceCount,
        int comparedImageSlotCount,
        int expectedChangedSlotCount,
        int actualChangedSlotCount,
        int unexpectedChangedSlotCount,
        int unchangedImageSlotCount,
        bool sourceLengthUnchanged,
        bool proposedEvidenceIsSuccess,
        bool selectedSlotChanged,
        bool unselectedImageSlotsUnchanged,
        bool savePreviewMatchesMutation,
        bool savePreviewRequiresManualConfirmation,
        bool saveCommandRemainsDisabled,
        IReadOnlyList<string>? changedSlotKeys = null,
        IReadOnlyList<string>? unexpectedChangedSlotKeys = null)
    {
        // Success is stored as given; it is not recomputed from the check flags or counts below.
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        OriginalEvidenceId = originalEvidenceId ?? string.Empty;
        MutationEvidenceId = mutationEvidenceId ?? string.Empty;
        ProposedEvidenceId = proposedEvidenceId ?? string.Empty;
        SavePreviewEvidenceId = savePreviewEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        GroupId = groupId;
        GroupName = groupName ?? string.Empty;
        SlotId = slotId;
        SlotName = slotName ?? string.Empty;
        Operation = operation;
        // Byte counts are clamped with Math.Max, so -5 is stored as 0; the long counts use 0L to
        // keep the long overload.
        OriginalByteCount = Math.Max(0L, originalByteCount);
        ProposedByteCount = Math.Max(0L, proposedByteCount);
        MutationChangedByteCount = Math.Max(0, mutationChangedByteCount);
        SavePreviewDifferenceCount = Math.Max(0, savePreviewDifferenceCount);
        ComparedImageSlotCount = Math.Max(0, comparedImageSlotCount);
        ExpectedChangedSlotCount = Math.Max(0, expectedChangedSlotCount);
        ActualChangedSlotCount = Math.Max(0, actualChangedSlotCount);
        UnexpectedChangedSlotCount = Math.Max(0, unexpectedChangedSlotCount);
        UnchangedImageSlotCount = Math.Max(0, unchangedImageSlotCount);
        SourceLengthUnchanged = sourceLengthUnchanged;
        ProposedEvidenceIsSuccess = proposedEvidenceIsSuccess;
        SelectedSlotChanged = selectedSlotChanged;
        UnselectedImageSlotsUnchanged = unselectedImageSlotsUnchanged;
        SavePreviewMatchesMutation = savePreviewMatchesMutation;
        SavePreviewRequiresManualConfirmation = savePreviewRequiresManualConfirmation;
        SaveCommandRemainsDisabled = saveCommandRemainsDisabled;
        // Null lists become empty arrays, so callers can enumerate without a null check.
        ChangedSlotKeys = changedSlotKeys?.ToArray() ?? Array.Empty<string>();
        UnexpectedChangedSlotKeys = unexpectedChangedSlotKeys?.ToArray() ?? Array.Empty<string>();
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public string OriginalEvidenceId { get; }

    public string MutationEvidenceId { get; }

    public string ProposedEvidenceId { get; }

    public string SavePreviewEvidenceId { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public int GroupId { get; }

    public string GroupName { get; }

    public int SlotId { get; }

    public string SlotName { get; }

    public DREditSlotMutationOperation Operation { get; }

    public long OriginalByteCount { get; }

    public long ProposedByteCount { get; }

    public int MutationChangedByteCount { get; }

    public int SavePreviewDifferenceCount { get; }

    public int ComparedImageSlotCount { get; }

    public int ExpectedChangedSlotCount { get; }

    public int ActualChangedSlotCount { get; }

    public int UnexpectedChangedSlotCount { get; }

    public int UnchangedImageSlotCount { get; }

    public bool SourceLengthUnchanged { get; }

    public bool ProposedEvidenceIsSuccess { get; }

    public bool SelectedSlotChanged { get; }

    public bool UnselectedImageSlotsUnchanged { get; }

    public bool SavePreviewMatchesMutation { get; }

    public bool SavePreviewRequiresManualConfirmation { get; }

    public bool SaveCommandRemainsDisabled { get; }

    public IReadOnlyList<string> ChangedSlotKeys { get; }

    public IReadOnlyList<string> UnexpectedChangedSlotKeys { get; }

    /// <summary>
    /// Uses the clamped count alone, not UnexpectedChangedSlotKeys, so it can be true while that
    /// list is empty.
    /// </summary>
    public bool HasUnexpectedSlotChanges => UnexpectedChangedSlotCount > 0;
}
