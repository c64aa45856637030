/*
 * These tests drive DREditSlotMutationService with a table of cases on the sample built in memory.
 * Each row gives an operation, a group and slot, optional import bytes and size, the expected stop
 * reason and the expected changed-byte count. An empty stop reason means success. On success the
 * proposal must be the same length as the source, and on refusal it must be empty. A second test
 * feeds a mutation, a preview and tampered bytes to the parity service. It expects the parity
 * service to catch a change outside the selected slot.
 */
using DradeRen.Core.DREdit;
using Xunit;

namespace DradeRen.Core.Tests.DREdit;

public sealed class DREditSlotMutationRulesTests
{
    private static readonly DREditSampleEvidenceService EvidenceService = new();

    /// <summary>
    /// Twelve zero bytes change all 12 A01 bytes, since none of them is zero. The first six-byte
    /// import is 2x1, matching its own size but not the 2x2 slot. The second six-byte import claims
    /// 2x2, which needs 12 bytes. Slot 112 is A02, a 0x0 slot. Group 102 holds only slot 1, so slot
    /// 2 is missing.
    /// </summary>
    public static TheoryData<DREditSlotMutationOperation, int, int, byte[]?, int, int, string, int> Cases => new()
    {
        // A fill counts only the bytes that differ: the first A01 pixel already holds 10,20,30.
        { DREditSlotMutationOperation.FillRgb, 101, 11, null, 0, 0, "", 9 },
        { DREditSlotMutationOperation.ImportRgb, 101, 11, new byte[12], 2, 2, "", 12 },
        { DREditSlotMutationOperation.ImportRgb, 101, 11, new byte[6], 2, 1, "dredit-slot-mutation-import-dimensions-mismatch", 0 },
        { DREditSlotMutationOperation.ImportRgb, 101, 11, new byte[6], 2, 2, "dredit-slot-mutation-import-rgb-size-mismatch", 0 },
        { DREditSlotMutationOperation.None, 101, 11, null, 0, 0, "dredit-slot-mutation-unsupported-operation", 0 },
        { DREditSlotMutationOperation.InvertRgb, 101, 112, null, 0, 0, "dredit-slot-mutation-slot-empty", 0 },
        { DREditSlotMutationOperation.InvertRgb, 102, 2, null, 0, 0, "dredit-slot-mutation-slot-missing", 0 },
    };

    [Theory]
    [MemberData(nameof(Cases))]
    public void Mutate_AppliesOnlySupportedEditsToAnImageSlot(
        DREditSlotMutationOperation operation,
        int groupId,
        int slotId,
        byte[]? importBytes,
        int importWidth,
        int importHeight,
        string expectedStopReason,
        int expectedChangedBytes)
    {
        var evidence = EvidenceService.BuildEvidenceFromBytes(DREditSampleFiles.Build(), "sample.dat");

        var result = new DREditSlotMutationService(EvidenceService).Mutate(new DREditSlotMutationRequest(
            evidence, groupId, slotId, operation, 10, 20, 30, importBytes, importWidth, importHeight));

        Assert.Equal(expectedStopReason, result.StopReason);
        Assert.Equal(expectedStopReason.Length == 0, result.IsSuccess);
        Assert.Equal(expectedChangedBytes, result.ChangedByteCount);
        // A refused mutation must carry no proposed bytes at all.
        Assert.Equal(result.IsSuccess ? evidence.SourceBytes.Count : 0, result.ProposedBytes.Count);
    }

    [Fact]
    public void MutationParity_FailsWhenAnUnselectedSlotChanged()
    {
        var evidence = EvidenceService.BuildEvidenceFromBytes(DREditSampleFiles.Build(), "sample.dat");
        var mutation = new DREditSlotMutationService(EvidenceService).Mutate(
            new DREditSlotMutationRequest(evidence, 101, 11, DREditSlotMutationOperation.InvertRgb));
        var proposed = mutation.ProposedBytes.ToArray();
        proposed[^1] ^= 0xff; // the last byte belongs to B01
        var preview = new DREditSavePreviewService(EvidenceService).BuildPreview(evidence, proposed);

        // The mutation only touched A01, but the tampered bytes also differ in B01. That gives
        // exactly one unexpected slot.
        var parity = new DREditMutationParityEvidenceService(EvidenceService).Compare(evidence, mutation, preview, proposed);

        Assert.False(parity.IsSuccess);
        Assert.Equal(1, parity.UnexpectedChangedSlotCount);
        Assert.False(parity.UnselectedImageSlotsUnchanged);
    }
}
