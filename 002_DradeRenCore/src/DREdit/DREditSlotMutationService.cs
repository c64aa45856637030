/*
 * Mutate checks a slot change request against sample evidence that was already built. It then
 * finds the slot by walking the big-endian group and slot records in the source bytes and checks
 * the slot's image header against the evidence. If those pass, it applies an invert, fill or
 * import to the slot's RGB bytes in a copy of the file. The injected evidence service rebuilds
 * evidence from that copy to confirm it still parses. Every outcome is returned through
 * CreateResult, which adds a hash-based id; failures carry empty proposed bytes and a stop reason,
 * and nothing here writes to disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit;

public sealed class DREditSlotMutationService : IDREditSlotMutationService
{
    /// <summary>
    /// Group records, slot records and the image payload header all share this length. The first
    /// two are an int32 id plus an int32 length, and the image header is an int32 width plus an
    /// int32 height, all big-endian.
    /// </summary>
    private const int RecordHeaderLength = 8;
    /// <summary>
    /// Pixels are stored as three consecutive bytes, which FillRgb writes in red, green, blue
    /// order.
    /// </summary>
    private const int BytesPerPixel = 3;
    /// <summary>
    /// Only these two group ids get a fixed display name in GetGroupName; any other id is shown as
    /// "Group N".
    /// </summary>
    private const int LowerGroupId = 101;
    private const int UpperGroupId = 102;

    /// <summary>
    /// Used once per successful pass, after the mutation, to parse the proposed bytes again.
    /// </summary>
    private readonly IDREditSampleEvidenceService sampleEvidenceService;

    /// <summary>
    /// The parameterless constructor wires in the concrete evidence service.
    /// </summary>
    public DREditSlotMutationService()
        : this(new DREditSampleEvidenceService())
    {
    }

    public DREditSlotMutationService(IDREditSampleEvidenceService sampleEvidenceService)
    {
        // A null service is rejected here, so Mutate can call it without a check.
        this.sampleEvidenceService = sampleEvidenceService ?? throw new ArgumentNullException(nameof(sampleEvidenceService));
    }

    /// <summary>
    /// Checks run from the request and evidence metadata down to the raw bytes, and the first
    /// failing check decides the stop reason. The order is: request, evidence, evidence success,
    /// source bytes, operation, slot in evidence, slot image, slot location, image header, import
    /// payload, and finally the reparse.
    /// </summary>
    public DREditSlotMutationResult Mutate(DREditSlotMutationRequest request)
    {
        if (request == null)
        {
            // With no request there is nothing to echo, so the ids are zero, the names are empty
            // and the operation is None.
            return CreateResult(
                false,
                "DREdit slot mutation request is required.",
                0,
                string.Empty,
                0,
                string.Empty,
                DREditSlotMutationOperation.None,
                0,
                0,
                0,
                string.Empty,
                string.Empty,
                Array.Empty<byte>(),
                "dredit-slot-mutation-request-missing");
        }

        DREditSampleEvidence evidence = request.Evidence;
        if (evidence == null)
        {
            return CreateResult(
                false,
                "DREdit sample evidence is required before slot bytes can be changed.",
                request.GroupId,
                GetGroupName(request.GroupId),
                request.SlotId,
                string.Empty,
                request.Operation,
                0,
                0,
                0,
                string.Empty,
                string.Empty,
                Array.Empty<byte>(),
                "dredit-slot-mutation-evidence-missing");
        }

        // The first evidence slot matching both ids is taken. Its names are used in messages even
        // on earlier failures, falling back to GetGroupName and an empty slot name when none
        // matches.
        DREditSampleSlot? selectedSlot = evidence.Slots
            .FirstOrDefault(item => item.GroupId == request.GroupId && item.SlotId == request.SlotId);
        string groupName = selectedSlot?.GroupName ?? GetGroupName(request.GroupId);
        string slotName = selectedSlot?.SlotName ?? string.Empty;
        // This copy is only read. The mutation works on a second copy made later, so the original
        // length and content stay available for reporting.
        byte[] originalBytes = evidence.SourceBytes.ToArray();

        // A failed evidence build is passed through with its own message and stop reason, or a
        // generic stop reason if it gave none.
        if (!evidence.IsSuccess)
        {
            return CreateResult(
                false,
                evidence.Message,
                request.GroupId,
                groupName,
                request.SlotId,
                slotName,
                request.Operation,
                originalBytes.Length,
                0,
                0,
                evidence.EvidenceId,
                string.Empty,
                Array.Empty<byte>(),
                string.IsNullOrWhiteSpace(evidence.StopReason)
                    ? "dredit-slot-mutation-evidence-unavailable"
                    : evidence.StopReason);
        }

        if (originalBytes.Length == 0)
        {
            return CreateResult(
                false,
                "DREdit slot mutation needs the source sample bytes.",
                request.GroupId,
                groupName,
                request.SlotId,
                slotName,
                request.Operation,
                originalBytes.Length,
                0,
                0,
                evidence.EvidenceId,
                string.Empty,
                Array.Empty<byte>(),
                "dredit-slot-mutation-source-bytes-missing");
        }

        // The operation is checked before the slot is looked at, so an unsupported operation on a
        // missing slot reports the operation.
        if (!IsSupportedOperation(request.Operation))
        {
            return CreateResult(
                false,
                "DREdit slot mutation operation is not supported yet.",
                request.GroupId,
                groupName,
                request.SlotId,
                slotName,
                request.Operation,
                originalBytes.Length,
                0,
                0,
                evidence.EvidenceId,
                string.Empty,
                Array.Empty<byte>(),
                "dredit-slot-mutation-unsupported-operation");
        }

        if (selectedSlot == null)
        {
            return CreateResult(
                false,
                "The selected DREdit sample slot was not found in the current evidence.",
                request.GroupId,
                groupName,
                request.SlotId,
                slotName,
                request.Operation,
                originalBytes.Length,
                0,
                0,
                evidence.EvidenceId,
                string.Empty,
                Array.Empty<byte>(),
                "dredit-slot-mutation-slot-missing");
        }

        // The evidence must report an image with RGB bytes. The byte count actually used later is
        // recomputed from the slot header, not taken from RgbByteCount.
        if (!selectedSlot.HasImage || selectedSlot.RgbByteCount == 0)
        {
            return CreateResult(
                false,
                "The selected DREdit sample slot has no RGB image bytes to change.",
                selectedSlot.GroupId,
                selectedSlot.GroupName,
                selectedSlot.SlotId,
                selectedSlot.SlotName,
                request.Operation,
                originalBytes.Length,
                0,
                0,
                evidence.EvidenceId,
                string.Empty,
                Array.Empty<byte>(),
                "dredit-slot-mutation-slot-empty");
        }

        // The slot is located again in the raw bytes instead of relying on offsets held by the
        // evidence. An empty failure reason means the walk reached the end without finding the
        // slot, which is reported as missing. A non-empty reason means the record structure was
        // broken, which is reported as invalid.
        if (!TryLocateSlot(originalBytes, request.GroupId, request.SlotId, out SlotLocation slotLocation, out string locateFailureReason))
        {
            return CreateResult(
                false,
                string.IsNullOrWhiteSpace(locateFailureReason)
                    ? "The selected DREdit sample slot could not be located in the source bytes."
                    : locateFailureReason,
                selectedSlot.GroupId,
                selectedSlot.GroupName,
                selectedSlot.SlotId,
                selectedSlot.SlotName,
                request.Operation,
                originalBytes.Length,
                0,
                0,
                evidence.EvidenceId,
                string.Empty,
                Array.Empty<byte>(),
                string.IsNullOrWhiteSpace(locateFailureReason)
                    ? "dredit-slot-mutation-slot-missing"
                    : "dredit-slot-mutation-slot-invalid");
        }

        // This yields the exact RGB span that ApplyMutation may touch. Past this point, offsets
        // rgbOffset through rgbOffset + rgbByteCount - 1 are known to lie inside the array.
        if (!TryValidateImagePayload(
                originalBytes,
                slotLocation.PayloadOffset,
                slotLocation.PayloadLength,
                selectedSlot,
                out int rgbOffset,
                out int rgbByteCount,
                out string invalidReason))
        {
            return CreateResult(
                false,
                invalidReason,
                selectedSlot.GroupId,
                selectedSlot.GroupName,
                selectedSlot.SlotId,
                selectedSlot.SlotName,
                request.Operation,
                originalBytes.Length,
                0,
                0,
                evidence.EvidenceId,
                string.Empty,
                Array.Empty<byte>(),
                "dredit-slot-mutation-slot-invalid");
        }

        // This check passes at once for operations other than ImportRgb. For imports it returns
        // its own specific stop reasons.
        if (!TryValidateImportPayload(request, selectedSlot, rgbByteCount, out invalidReason, out string importStopReason))
        {
            return CreateResult(
                false,
                invalidReason,
                selectedSlot.GroupId,
                selectedSlot.GroupName,
                selectedSlot.SlotId,
                selectedSlot.SlotName,
                request.Operation,
                originalBytes.Length,
                0,
                0,
                evidence.EvidenceId,
                string.Empty,
                Array.Empty<byte>(),
                importStopReason);
        }

        // The mutation is applied to a separate copy, so originalBytes still reflects the source
        // when counts and ids are built.
        byte[] proposedBytes = originalBytes.ToArray();
        int changedByteCount = ApplyMutation(proposedBytes, rgbOffset, rgbByteCount, request);
        // Parsing the mutated bytes with the same source path confirms that the whole file, not
        // just the edited slot, still yields valid evidence. usedLastGood is false because these
        // bytes are fresh.
        DREditSampleEvidence proposedEvidence = sampleEvidenceService.BuildEvidenceFromBytes(
            proposedBytes,
            evidence.SourcePath,
            usedLastGood: false);
        // Counts and the proposed evidence id are still reported on this failure, but the bytes
        // themselves are withheld.
        if (!proposedEvidence.IsSuccess)
        {
            return CreateResult(
                false,
                $"Proposed DREdit slot bytes are invalid: {proposedEvidence.Message}",
                selectedSlot.GroupId,
                selectedSlot.GroupName,
                selectedSlot.SlotId,
                selectedSlot.SlotName,
                request.Operation,
                originalBytes.Length,
                proposedBytes.Length,
                changedByteCount,
                evidence.EvidenceId,
                proposedEvidence.EvidenceId,
                Array.Empty<byte>(),
                "dredit-slot-mutation-proposed-invalid");
        }

        // Only this path returns the proposed bytes, and it is the only result with an empty stop
        // reason.
        string message = BuildSuccessMessage(selectedSlot, changedByteCount);
        return CreateResult(
            true,
            message,
            selectedSlot.GroupId,
            selectedSlot.GroupName,
            selectedSlot.SlotId,
            selectedSlot.SlotName,
            request.Operation,
            originalBytes.Length,
            proposedBytes.Length,
            changedByteCount,
            evidence.EvidenceId,
            proposedEvidence.EvidenceId,
            proposedBytes,
            string.Empty);
    }

    /// <summary>
    /// Any other enum value, including None, is refused before any bytes are touched.
    /// </summary>
    private static bool IsSupportedOperation(DREditSlotMutationOperation operation)
    {
        return operation == DREditSlotMutationOperation.InvertRgb
            || operation == DREditSlotMutationOperation.FillRgb
            || operation == DREditSlotMutationOperation.ImportRgb;
    }

    /// <summary>
    /// ApplyMutation edits proposedBytes in place within the span checked by the caller. It returns
    /// how many bytes actually changed value, not how many were visited. An unrecognised operation
    /// changes nothing and returns 0.
    /// </summary>
    private static int ApplyMutation(byte[] proposedBytes, int rgbOffset, int rgbByteCount, DREditSlotMutationRequest request)
    {
        if (request.Operation == DREditSlotMutationOperation.InvertRgb)
        {
            int changedByteCount = 0;
            for (int index = 0; index < rgbByteCount; index++)
            {
                int offset = rgbOffset + index;
                byte originalByte = proposedBytes[offset];
                // XOR with 0xff flips every bit, so each byte differs from its original and the
                // count always equals rgbByteCount. For example, 0x00 becomes 0xff and 0x7f
                // becomes 0x80.
                byte proposedByte = (byte)(originalByte ^ 0xff);
                if (originalByte != proposedByte)
                {
                    changedByteCount++;
                }

                proposedBytes[offset] = proposedByte;
            }

            return changedByteCount;
        }

        if (request.Operation == DREditSlotMutationOperation.FillRgb)
        {
            int changedByteCount = 0;
            // rgbByteCount is width * height * 3, so stepping by three keeps offset + 2 in range.
            // For a 2x1 image (6 bytes), filling with 255,0,0 over pixels (255,0,0) and (0,0,0)
            // changes only 1 byte.
            for (int offset = 0; offset < rgbByteCount; offset += BytesPerPixel)
            {
                changedByteCount += SetRgbByte(proposedBytes, rgbOffset + offset, request.FillRed);
                changedByteCount += SetRgbByte(proposedBytes, rgbOffset + offset + 1, request.FillGreen);
                changedByteCount += SetRgbByte(proposedBytes, rgbOffset + offset + 2, request.FillBlue);
            }

            return changedByteCount;
        }

        if (request.Operation == DREditSlotMutationOperation.ImportRgb)
        {
            int changedByteCount = 0;
            for (int index = 0; index < rgbByteCount; index++)
            {
                // The import length was checked to equal rgbByteCount, so every index is valid.
                // The copy is byte for byte, with no pixel conversion.
                changedByteCount += SetRgbByte(proposedBytes, rgbOffset + index, request.ImportRgbBytes[index]);
            }

            return changedByteCount;
        }

        return 0;
    }

    /// <summary>
    /// SetRgbByte leaves an equal byte alone and returns 0. Otherwise it writes the value and
    /// returns 1, and ApplyMutation sums these results.
    /// </summary>
    private static int SetRgbByte(byte[] proposedBytes, int offset, byte value)
    {
        if (proposedBytes[offset] == value)
        {
            return 0;
        }

        proposedBytes[offset] = value;
        return 1;
    }

    /// <summary>
    /// The data is a sequence of group records, each [id][length][payload], and a target group's
    /// payload is a sequence of slot records with the same layout. The method returns the first
    /// matching slot's payload span. It returns false with an empty reason if no match exists, or
    /// false with a reason when a header is cut short or a length runs past its container.
    /// </summary>
    private static bool TryLocateSlot(
        byte[] data,
        int targetGroupId,
        int targetSlotId,
        out SlotLocation location,
        out string invalidReason)
    {
        location = SlotLocation.Empty;
        invalidReason = string.Empty;
        int offset = 0;
        while (offset < data.Length)
        {
            // Fewer than eight bytes left cannot hold a group header, so trailing bytes are
            // treated as an error rather than ignored.
            if (data.Length - offset < RecordHeaderLength)
            {
                invalidReason = "The DREdit sample file ended inside a group header.";
                return false;
            }

            int groupId = ReadInt32BigEndian(data, offset);
            int groupLength = ReadInt32BigEndian(data, offset + 4);
            int groupPayloadOffset = offset + RecordHeaderLength;
            // A length read with its top bit set comes out negative and is rejected. Comparing
            // against the remaining byte count avoids the int overflow that offset + length could
            // hit.
            if (groupLength < 0 || groupLength > data.Length - groupPayloadOffset)
            {
                invalidReason = $"The DREdit sample group {groupId.ToString(CultureInfo.InvariantCulture)} has an invalid length.";
                return false;
            }

            // If several groups share the target id, each one is searched in turn until the slot
            // is found, because the walk continues after a matching group.
            if (groupId == targetGroupId)
            {
                int slotOffset = groupPayloadOffset;
                int groupEnd = groupPayloadOffset + groupLength;
                while (slotOffset < groupEnd)
                {
                    if (groupEnd - slotOffset < RecordHeaderLength)
                    {
                        invalidReason = $"The {GetGroupName(groupId)} sample group ended inside a slot header.";
                        return false;
                    }

                    int slotId = ReadInt32BigEndian(data, slotOffset);
                    int slotLength = ReadInt32BigEndian(data, slotOffset + 4);
                    int slotPayloadOffset = slotOffset + RecordHeaderLength;
                    // Slot lengths are bounded by the group end, so a slot can never reach into
                    // the next group.
                    if (slotLength < 0 || slotLength > groupEnd - slotPayloadOffset)
                    {
                        invalidReason = $"The {GetGroupName(groupId)} sample slot {slotId.ToString(CultureInfo.InvariantCulture)} has an invalid length.";
                        return false;
                    }

                    if (slotId == targetSlotId)
                    {
                        location = new SlotLocation(slotPayloadOffset, slotLength);
                        return true;
                    }

                    slotOffset = slotPayloadOffset + slotLength;
                }
            }

            // Groups that do not match are skipped whole; their slot records are not checked.
            offset = groupPayloadOffset + groupLength;
        }

        // Reaching the end exactly without a match leaves invalidReason empty, which Mutate reads
        // as a missing slot.
        return false;
    }

    /// <summary>
    /// The image payload is [width][height] followed by width * height * 3 RGB bytes. Bytes after
    /// the RGB data are allowed and left untouched.
    /// </summary>
    private static bool TryValidateImagePayload(
        byte[] data,
        int payloadOffset,
        int payloadLength,
        DREditSampleSlot slot,
        out int rgbOffset,
        out int rgbByteCount,
        out string invalidReason)
    {
        rgbOffset = 0;
        rgbByteCount = 0;
        invalidReason = string.Empty;
        if (payloadLength < RecordHeaderLength)
        {
            invalidReason = "The selected DREdit sample slot is shorter than the legacy image header.";
            return false;
        }

        int width = ReadInt32BigEndian(data, payloadOffset);
        int height = ReadInt32BigEndian(data, payloadOffset + 4);
        // A mismatch with the evidence is reported before the size sanity checks, so a changed
        // header shows up as stale metadata.
        if (width != slot.Width || height != slot.Height)
        {
            invalidReason = "The selected DREdit sample slot metadata changed after evidence was built.";
            return false;
        }

        if (width <= 0 || height <= 0)
        {
            invalidReason = "The selected DREdit sample slot has invalid image dimensions.";
            return false;
        }

        // The product is computed in long so large sizes cannot wrap. For example, 40000 x 40000 x
        // 3 = 4,800,000,000 exceeds int.MaxValue and is rejected.
        long expectedRgbByteCount = (long)width * height * BytesPerPixel;
        if (expectedRgbByteCount <= 0 || expectedRgbByteCount > int.MaxValue)
        {
            invalidReason = "The selected DREdit sample slot has an unsupported RGB byte count.";
            return false;
        }

        // The room after the eight-byte header must hold every RGB byte. A 2x2 image needs 12
        // bytes, so its payload must be at least 20 bytes.
        if (expectedRgbByteCount > payloadLength - RecordHeaderLength)
        {
            invalidReason = "The selected DREdit sample slot ended before all RGB bytes were available.";
            return false;
        }

        rgbOffset = payloadOffset + RecordHeaderLength;
        rgbByteCount = (int)expectedRgbByteCount;
        return true;
    }

    /// <summary>
    /// Imports must match the evidence slot's dimensions and the RGB byte count computed from the
    /// slot header, which makes ApplyMutation's indexing safe.
    /// </summary>
    private static bool TryValidateImportPayload(
        DREditSlotMutationRequest request,
        DREditSampleSlot slot,
        int rgbByteCount,
        out string invalidReason,
        out string stopReason)
    {
        invalidReason = string.Empty;
        stopReason = string.Empty;
        if (request.Operation != DREditSlotMutationOperation.ImportRgb)
        {
            return true;
        }

        if (request.ImportWidth != slot.Width || request.ImportHeight != slot.Height)
        {
            invalidReason = "Imported RGB dimensions must match the selected DREdit sample slot.";
            stopReason = "dredit-slot-mutation-import-dimensions-mismatch";
            return false;
        }

        if (request.ImportRgbBytes.Count != rgbByteCount)
        {
            invalidReason = "Imported RGB byte count must match the selected DREdit sample slot.";
            stopReason = "dredit-slot-mutation-import-rgb-size-mismatch";
            return false;
        }

        return true;
    }

    /// <summary>
    /// CreateResult is the single place results are built. Each result gets an evidence id derived
    /// from its outcome fields, while the message, names and proposed bytes do not feed that id.
    /// </summary>
    private static DREditSlotMutationResult CreateResult(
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
        IReadOnlyList<byte> proposedBytes,
        string stopReason)
    {
        // Two results with the same outcome, ids, counts, input evidence ids and stop reason get
        // the same id. Changes to the byte content only affect it through proposedEvidenceId.
        string evidenceId = CreateEvidenceId(
            isSuccess,
            groupId,
            slotId,
            operation,
            originalByteCount,
            proposedByteCount,
            changedByteCount,
            originalEvidenceId,
            proposedEvidenceId,
            stopReason);
        return new DREditSlotMutationResult(
            isSuccess,
            message,
            groupId,
            groupName,
            slotId,
            slotName,
            operation,
            originalByteCount,
            proposedByteCount,
            changedByteCount,
            originalEvidenceId,
            proposedEvidenceId,
            evidenceId,
            stopReason,
            proposedBytes);
    }

    /// <summary>
    /// The text states that bytes were only prepared; the count is formatted with the invariant
    /// culture.
    /// </summary>
    private static string BuildSuccessMessage(DREditSampleSlot slot, int changedByteCount)
    {
        return string.Concat(
            "DREdit slot mutation prepared ",
            changedByteCount.ToString(CultureInfo.InvariantCulture),
            " changed RGB byte(s) for ",
            slot.GroupName,
            " / ",
            slot.SlotName,
            ". No file was written.");
    }

    private static string GetGroupName(int groupId)
    {
        if (groupId == LowerGroupId)
        {
            return "Lower";
        }

        return groupId == UpperGroupId
            ? "Upper"
            : "Group " + groupId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The most significant byte comes first, so 00 00 01 02 reads as 258. A first byte of 0x80 or
    /// more shifts into the sign bit and gives a negative value. Callers must ensure four bytes
    /// exist from offset.
    /// </summary>
    private static int ReadInt32BigEndian(byte[] data, int offset)
    {
        return (data[offset] << 24)
            | (data[offset + 1] << 16)
            | (data[offset + 2] << 8)
            | data[offset + 3];
    }

    /// <summary>
    /// The fields are joined with a pipe, with null strings treated as empty and numbers formatted
    /// with the invariant culture. The first 8 bytes of their SHA-256 hash become 16 lowercase hex
    /// characters after a fixed prefix.
    /// </summary>
    private static string CreateEvidenceId(
        bool isSuccess,
        int groupId,
        int slotId,
        DREditSlotMutationOperation operation,
        long originalByteCount,
        long proposedByteCount,
        int changedByteCount,
        string originalEvidenceId,
        string proposedEvidenceId,
        string stopReason)
    {
        const string separator = "|";
        string payload = string.Join(
            separator,
            isSuccess ? "success" : "failure",
            groupId.ToString(CultureInfo.InvariantCulture),
            slotId.ToString(CultureInfo.InvariantCulture),
            operation.ToString(),
            originalByteCount.ToString(CultureInfo.InvariantCulture),
            proposedByteCount.ToString(CultureInfo.InvariantCulture),
            changedByteCount.ToString(CultureInfo.InvariantCulture),
            originalEvidenceId ?? string.Empty,
            proposedEvidenceId ?? string.Empty,
            stopReason ?? string.Empty);
        using SHA256 sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(payload));
        var builder = new StringBuilder();
        // SHA-256 yields 32 bytes, so the loop always stops at eight bytes.
        for (int index = 0; index < 8 && index < hash.Length; index++)
        {
            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return $"dredit-slot-mutation-{builder}";
    }

    /// <summary>
    /// SlotLocation holds a slot payload's offset and length within the source bytes. Empty is the
    /// placeholder out value when location fails.
    /// </summary>
    private readonly struct SlotLocation
    {
        public static readonly SlotLocation Empty = new(0, 0);

        public SlotLocation(int payloadOffset, int payloadLength)
        {
            PayloadOffset = payloadOffset;
            PayloadLength = payloadLength;
        }

        public int PayloadOffset { get; }

        public int PayloadLength { get; }
    }
}
