/*
 * Checks that a slot mutation changed exactly the selected image slot of a sample, and that its
 * save preview agrees with it while still gating the save. Compare first runs a chain of input
 * guards; the first missing or failed input returns failure evidence that carries its stop reason.
 * It then rebuilds sample evidence from the proposed bytes through the injected sample evidence
 * service and diffs the image slots of both evidences, keyed by "group:slot". An ordered rule list
 * decides the final stop reason. Every outcome is funnelled through CreateEvidence, which attaches
 * a hashed evidence id. The only state held is the injected service.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit;

public sealed class DREditMutationParityEvidenceService : IDREditMutationParityEvidenceService
{
    /// <summary>
    /// The preview counts as requiring manual confirmation only when its ManualConfirmationRequired
    /// flag is set and its StopReason equals this exact text.
    /// </summary>
    private const string ManualConfirmationStopReason = "dredit-save-preview-manual-confirm-required";

    /// <summary>
    /// Used only to parse the proposed bytes into comparable slot evidence.
    /// </summary>
    private readonly IDREditSampleEvidenceService sampleEvidenceService;

    /// <summary>
    /// Convenience constructor that wires in a new default DREditSampleEvidenceService.
    /// </summary>
    public DREditMutationParityEvidenceService()
        : this(new DREditSampleEvidenceService())
    {
    }

    public DREditMutationParityEvidenceService(IDREditSampleEvidenceService sampleEvidenceService)
    {
        // Null is rejected here so Compare can call the service without further checks.
        this.sampleEvidenceService = sampleEvidenceService ?? throw new ArgumentNullException(nameof(sampleEvidenceService));
    }

    /// <summary>
    /// Guards run in a fixed order: original evidence, mutation, proposed bytes, proposed evidence,
    /// save preview. The first failing guard returns failure evidence whose check flags stay at
    /// their false defaults. Only when all pass are the slots compared and the parity rules
    /// applied.
    /// </summary>
    public DREditMutationParityEvidence Compare(
        DREditSampleEvidence originalEvidence,
        DREditSlotMutationResult mutation,
        DREditSavePreview savePreview,
        IReadOnlyList<byte>? proposedBytes = null)
    {
        if (originalEvidence == null)
        {
            return CreateEvidence(
                false,
                "DREdit mutation parity needs the original sample evidence.",
                "dredit-mutation-parity-original-missing",
                originalEvidence: null,
                mutation,
                proposedEvidence: null,
                savePreview: savePreview,
                originalByteCount: 0L,
                proposedByteCount: 0L);
        }

        if (!originalEvidence.IsSuccess)
        {
            // A failed original keeps its own stop reason so the caller sees the root cause; a
            // blank reason falls back to a parity-specific one.
            string originalStopReason = string.IsNullOrWhiteSpace(originalEvidence.StopReason)
                ? "dredit-mutation-parity-original-unavailable"
                : originalEvidence.StopReason;
            // The original byte count comes from the source bytes, and the proposed count is 0
            // because nothing was proposed yet.
            return CreateEvidence(
                false,
                originalEvidence.Message,
                originalStopReason,
                originalEvidence,
                mutation,
                proposedEvidence: null,
                savePreview,
                originalEvidence.SourceBytes.Count,
                0L);
        }

        if (mutation == null)
        {
            return CreateEvidence(
                false,
                "DREdit mutation parity needs a Core slot mutation result.",
                "dredit-mutation-parity-mutation-missing",
                originalEvidence,
                mutation: null,
                proposedEvidence: null,
                savePreview,
                originalEvidence.SourceBytes.Count,
                0L);
        }

        if (!mutation.IsSuccess)
        {
            string mutationStopReason = string.IsNullOrWhiteSpace(mutation.StopReason)
                ? "dredit-mutation-parity-mutation-unavailable"
                : mutation.StopReason;
            // Even on failure the byte counts come from the mutation result, so the evidence shows
            // the sizes the mutation reported.
            return CreateEvidence(
                false,
                mutation.Message,
                mutationStopReason,
                originalEvidence,
                mutation,
                proposedEvidence: null,
                savePreview,
                mutation.OriginalByteCount,
                mutation.ProposedByteCount);
        }

        // An explicit proposedBytes argument takes precedence over the mutation's bytes. An empty,
        // non-null argument does not fall back to the mutation, so it triggers the missing-bytes
        // stop below.
        byte[] proposed = proposedBytes?.ToArray() ?? mutation.ProposedBytes.ToArray();
        // Zero bytes cannot be parsed into a sample, so they are reported as missing rather than
        // passed to the evidence service.
        if (proposed.Length == 0)
        {
            return CreateEvidence(
                false,
                "DREdit mutation parity needs proposed sample bytes.",
                "dredit-mutation-parity-proposed-missing",
                originalEvidence,
                mutation,
                proposedEvidence: null,
                savePreview,
                mutation.OriginalByteCount,
                0L);
        }

        // The proposed bytes are parsed under the original source path so both evidences describe
        // the same file; usedLastGood is false because these bytes are freshly proposed.
        DREditSampleEvidence proposedEvidence = sampleEvidenceService.BuildEvidenceFromBytes(
            proposed,
            originalEvidence.SourcePath,
            usedLastGood: false);
        if (!proposedEvidence.IsSuccess)
        {
            // The invalid proposed evidence is still attached so its own details can be inspected.
            // proposedEvidenceIsSuccess keeps its false default here.
            return CreateEvidence(
                false,
                "DREdit mutation parity stopped because proposed sample bytes are invalid: " + proposedEvidence.Message,
                "dredit-mutation-parity-proposed-invalid",
                originalEvidence,
                mutation,
                proposedEvidence,
                savePreview,
                mutation.OriginalByteCount,
                proposed.Length);
        }

        if (savePreview == null)
        {
            // From this point the proposed evidence has passed, so the remaining early returns
            // report proposedEvidenceIsSuccess as true.
            return CreateEvidence(
                false,
                "DREdit mutation parity needs a save preview.",
                "dredit-mutation-parity-preview-missing",
                originalEvidence,
                mutation,
                proposedEvidence,
                savePreview: null,
                mutation.OriginalByteCount,
                proposed.Length,
                proposedEvidenceIsSuccess: true);
        }

        if (!savePreview.IsSuccess)
        {
            string previewStopReason = string.IsNullOrWhiteSpace(savePreview.StopReason)
                ? "dredit-mutation-parity-preview-unavailable"
                : savePreview.StopReason;
            return CreateEvidence(
                false,
                savePreview.Message,
                previewStopReason,
                originalEvidence,
                mutation,
                proposedEvidence,
                savePreview,
                mutation.OriginalByteCount,
                proposed.Length,
                proposedEvidenceIsSuccess: true);
        }

        // Only slots that hold an image enter these maps. A slot whose image was cleared is
        // therefore absent from the proposed map and is counted as changed in the first loop.
        Dictionary<string, DREditSampleSlot> originalSlots = BuildImageSlotMap(originalEvidence);
        Dictionary<string, DREditSampleSlot> proposedSlots = BuildImageSlotMap(proposedEvidence);
        // Uses the same "group:slot" format as the map keys, so the selected slot can be looked up
        // in the changed set.
        string selectedSlotIdentity = CreateSlotIdentity(mutation.GroupId, mutation.SlotId);
        // Labels are collected in ordinal key order, original slots first and then newly added
        // ones.
        List<string> actualChangedSlotKeys = new();
        // Every slot key that actually changed. The selected slot is then checked against it, and
        // any other member counts as unexpected.
        HashSet<string> changedSlotIdentities = new(StringComparer.Ordinal);
        int comparedImageSlotCount = 0;

        // Each original image slot is compared once. A key missing from the proposed map counts as
        // changed without calling SlotChanged.
        foreach (KeyValuePair<string, DREditSampleSlot> originalEntry in originalSlots.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            comparedImageSlotCount++;
            bool changed = !proposedSlots.TryGetValue(originalEntry.Key, out DREditSampleSlot? proposedSlot) ||
                           SlotChanged(originalEntry.Value, proposedSlot);
            if (!changed)
            {
                continue;
            }

            changedSlotIdentities.Add(originalEntry.Key);
            actualChangedSlotKeys.Add(FormatSlotLabel(originalEntry.Value));
        }

        // Covers an image placed into a slot that was empty before. An added slot other than the
        // selected one counts as an unexpected change below.
        foreach (KeyValuePair<string, DREditSampleSlot> proposedEntry in proposedSlots.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            if (originalSlots.ContainsKey(proposedEntry.Key))
            {
                continue;
            }

            // Added slots widen the compared count to the union of both key sets. For example, 3
            // original image slots plus 1 newly filled slot gives 4 compared slots.
            comparedImageSlotCount++;
            changedSlotIdentities.Add(proposedEntry.Key);
            actualChangedSlotKeys.Add(FormatSlotLabel(proposedEntry.Value));
        }

        List<string> unexpectedChangedSlotKeys = new();
        // Walks the same key union in ordinal order, reusing the changed set. Any changed key
        // other than the selected one is unexpected, whether it was modified, cleared or newly
        // filled.
        foreach (KeyValuePair<string, DREditSampleSlot> slotEntry in originalSlots
                     .Concat(proposedSlots.Where(item => !originalSlots.ContainsKey(item.Key)))
                     .OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            if (changedSlotIdentities.Contains(slotEntry.Key) &&
                !string.Equals(slotEntry.Key, selectedSlotIdentity, StringComparison.Ordinal))
            {
                unexpectedChangedSlotKeys.Add(FormatSlotLabel(slotEntry.Value));
            }
        }

        // If the selected slot did not change, the result fails with the selected-slot-unchanged
        // reason even when nothing else changed.
        bool selectedSlotChanged = changedSlotIdentities.Contains(selectedSlotIdentity);
        int changedSlotCount = changedSlotIdentities.Count;
        int unexpectedChangedSlotCount = unexpectedChangedSlotKeys.Count;
        // For example, 4 compared slots with 1 changed leaves 3 unchanged. The clamp keeps the
        // count from going below zero.
        int unchangedImageSlotCount = Math.Max(0, comparedImageSlotCount - changedSlotCount);
        // The length counts as unchanged only when the raw byte counts, the mutation's own counts
        // and the preview's added/removed counts all agree on an in-place edit.
        bool sourceLengthUnchanged = originalEvidence.SourceBytes.Count == proposed.Length &&
                                     mutation.OriginalByteCount == mutation.ProposedByteCount &&
                                     savePreview.AddedByteCount == 0 &&
                                     savePreview.RemovedByteCount == 0;
        // The preview must report changes and match the mutation on byte counts and evidence ids.
        // Its proposed id must also equal the id of the evidence rebuilt here from the proposed
        // bytes, not just the id the mutation claims.
        bool savePreviewMatchesMutation = savePreview.HasChanges &&
            savePreview.ChangedByteCount == mutation.ChangedByteCount &&
            savePreview.TotalDifferenceCount == mutation.ChangedByteCount &&
            savePreview.OriginalByteCount == mutation.OriginalByteCount &&
            savePreview.ProposedByteCount == mutation.ProposedByteCount &&
            string.Equals(savePreview.OriginalEvidenceId, mutation.OriginalEvidenceId, StringComparison.Ordinal) &&
            string.Equals(savePreview.ProposedEvidenceId, mutation.ProposedEvidenceId, StringComparison.Ordinal) &&
            string.Equals(savePreview.ProposedEvidenceId, proposedEvidence.EvidenceId, StringComparison.Ordinal);
        bool savePreviewRequiresManualConfirmation = savePreview.ManualConfirmationRequired &&
            string.Equals(savePreview.StopReason, ManualConfirmationStopReason, StringComparison.Ordinal);
        // Success requires the save command to be off; parity evidence never permits an immediate
        // write.
        bool saveCommandRemainsDisabled = !savePreview.SaveCommandEnabled;

        // An empty stop reason is the success signal, so isSuccess is derived from it rather than
        // computed separately.
        string stopReason = ResolveStopReason(
            sourceLengthUnchanged,
            selectedSlotChanged,
            unexpectedChangedSlotCount,
            savePreviewMatchesMutation,
            savePreviewRequiresManualConfirmation,
            saveCommandRemainsDisabled);
        bool isSuccess = string.IsNullOrWhiteSpace(stopReason);
        string message = isSuccess
            ? "DREdit mutation parity evidence is ready: only " +
              mutation.GroupName +
              " / " +
              mutation.SlotName +
              " changed, save preview requires manual confirmation, and WinUI write remains disabled."
            : "DREdit mutation parity stopped: " + stopReason + ".";

        // expectedChangedSlotCount is fixed at 1 because a slot mutation targets exactly one slot.
        // unselectedImageSlotsUnchanged is true exactly when the unexpected list is empty.
        return CreateEvidence(
            isSuccess,
            message,
            stopReason,
            originalEvidence,
            mutation,
            proposedEvidence,
            savePreview,
            mutation.OriginalByteCount,
            proposed.Length,
            mutation.ChangedByteCount,
            savePreview.TotalDifferenceCount,
            comparedImageSlotCount,
            expectedChangedSlotCount: 1,
            changedSlotCount,
            unexpectedChangedSlotCount,
            unchangedImageSlotCount,
            sourceLengthUnchanged,
            proposedEvidenceIsSuccess: true,
            selectedSlotChanged,
            unselectedImageSlotsUnchanged: unexpectedChangedSlotKeys.Count == 0,
            savePreviewMatchesMutation,
            savePreviewRequiresManualConfirmation,
            saveCommandRemainsDisabled,
            actualChangedSlotKeys,
            unexpectedChangedSlotKeys);
    }

    /// <summary>
    /// Keys are ordinal "group:slot" strings. If two image slots share a key, the later one
    /// overwrites the earlier one.
    /// </summary>
    private static Dictionary<string, DREditSampleSlot> BuildImageSlotMap(DREditSampleEvidence evidence)
    {
        Dictionary<string, DREditSampleSlot> slots = new(StringComparer.Ordinal);
        foreach (DREditSampleSlot slot in evidence.Slots.Where(slot => slot.HasImage))
        {
            slots[CreateSlotIdentity(slot.GroupId, slot.SlotId)] = slot;
        }

        return slots;
    }

    /// <summary>
    /// Compares dimensions, the declared RGB byte count, the image flag and the RGB bytes element
    /// by element. Group and slot names do not affect the result.
    /// </summary>
    private static bool SlotChanged(DREditSampleSlot original, DREditSampleSlot proposed)
    {
        return original.Width != proposed.Width ||
               original.Height != proposed.Height ||
               original.RgbByteCount != proposed.RgbByteCount ||
               original.HasImage != proposed.HasImage ||
               !original.RgbBytes.SequenceEqual(proposed.RgbBytes);
    }

    /// <summary>
    /// The checks run in priority order and only the first failure is reported. For example, a
    /// length mismatch combined with an unexpected slot change yields the length-mismatch reason.
    /// </summary>
    private static string ResolveStopReason(
        bool sourceLengthUnchanged,
        bool selectedSlotChanged,
        int unexpectedChangedSlotCount,
        bool savePreviewMatchesMutation,
        bool savePreviewRequiresManualConfirmation,
        bool saveCommandRemainsDisabled)
    {
        if (!sourceLengthUnchanged)
        {
            return "dredit-mutation-parity-length-mismatch";
        }

        if (!selectedSlotChanged)
        {
            return "dredit-mutation-parity-selected-slot-unchanged";
        }

        if (unexpectedChangedSlotCount > 0)
        {
            return "dredit-mutation-parity-unexpected-slot-change";
        }

        if (!savePreviewMatchesMutation)
        {
            return "dredit-mutation-parity-preview-mismatch";
        }

        if (!savePreviewRequiresManualConfirmation)
        {
            return "dredit-mutation-parity-preview-confirmation-missing";
        }

        // An empty string is returned only when every rule holds, including a disabled save
        // command.
        return saveCommandRemainsDisabled ? string.Empty : "dredit-mutation-parity-save-command-enabled";
    }

    /// <summary>
    /// Optional parameters default to 0, false or null, so guard failures produce evidence whose
    /// checks all read as failed.
    /// </summary>
    private static DREditMutationParityEvidence CreateEvidence(
        bool isSuccess,
        string message,
        string stopReason,
        DREditSampleEvidence? originalEvidence,
        DREditSlotMutationResult? mutation,
        DREditSampleEvidence? proposedEvidence,
        DREditSavePreview? savePreview,
        long originalByteCount,
        long proposedByteCount,
        int mutationChangedByteCount = 0,
        int savePreviewDifferenceCount = 0,
        int comparedImageSlotCount = 0,
        int expectedChangedSlotCount = 0,
        int actualChangedSlotCount = 0,
        int unexpectedChangedSlotCount = 0,
        int unchangedImageSlotCount = 0,
        bool sourceLengthUnchanged = false,
        bool proposedEvidenceIsSuccess = false,
        bool selectedSlotChanged = false,
        bool unselectedImageSlotsUnchanged = false,
        bool savePreviewMatchesMutation = false,
        bool savePreviewRequiresManualConfirmation = false,
        bool saveCommandRemainsDisabled = false,
        IReadOnlyList<string>? changedSlotKeys = null,
        IReadOnlyList<string>? unexpectedChangedSlotKeys = null)
    {
        // Each id falls back from the most direct source to the mutation and then to the preview,
        // so failure evidence still carries whatever ids were available.
        string originalEvidenceId = originalEvidence?.EvidenceId ?? mutation?.OriginalEvidenceId ?? savePreview?.OriginalEvidenceId ?? string.Empty;
        string mutationEvidenceId = mutation?.EvidenceId ?? string.Empty;
        string proposedEvidenceId = proposedEvidence?.EvidenceId ?? mutation?.ProposedEvidenceId ?? savePreview?.ProposedEvidenceId ?? string.Empty;
        string savePreviewEvidenceId = savePreview?.EvidenceId ?? string.Empty;
        int groupId = mutation?.GroupId ?? 0;
        string groupName = mutation?.GroupName ?? string.Empty;
        int slotId = mutation?.SlotId ?? 0;
        string slotName = mutation?.SlotName ?? string.Empty;
        DREditSlotMutationOperation operation = mutation?.Operation ?? DREditSlotMutationOperation.None;
        // The id is built from the same inputs that go into the returned evidence, so identical
        // comparisons yield identical ids.
        string evidenceId = CreateEvidenceId(
            isSuccess,
            originalEvidenceId,
            mutationEvidenceId,
            proposedEvidenceId,
            savePreviewEvidenceId,
            groupId,
            slotId,
            operation,
            originalByteCount,
            proposedByteCount,
            mutationChangedByteCount,
            savePreviewDifferenceCount,
            comparedImageSlotCount,
            actualChangedSlotCount,
            unexpectedChangedSlotCount,
            stopReason);

        return new DREditMutationParityEvidence(
            isSuccess,
            message,
            originalEvidenceId,
            mutationEvidenceId,
            proposedEvidenceId,
            savePreviewEvidenceId,
            evidenceId,
            stopReason,
            groupId,
            groupName,
            slotId,
            slotName,
            operation,
            originalByteCount,
            proposedByteCount,
            mutationChangedByteCount,
            savePreviewDifferenceCount,
            comparedImageSlotCount,
            expectedChangedSlotCount,
            actualChangedSlotCount,
            unexpectedChangedSlotCount,
            unchangedImageSlotCount,
            sourceLengthUnchanged,
            proposedEvidenceIsSuccess,
            selectedSlotChanged,
            unselectedImageSlotsUnchanged,
            savePreviewMatchesMutation,
            savePreviewRequiresManualConfirmation,
            saveCommandRemainsDisabled,
            changedSlotKeys,
            unexpectedChangedSlotKeys);
    }

    /// <summary>
    /// Pipe-joins the fields using invariant-culture numbers, hashes the UTF-8 text with SHA-256
    /// and keeps the first 8 bytes as lowercase hex. The result is "dredit-mutation-parity-"
    /// followed by 16 hex characters. The message, names and individual check flags other than
    /// isSuccess are not hashed, so results that differ only in those share an id.
    /// </summary>
    private static string CreateEvidenceId(
        bool isSuccess,
        string originalEvidenceId,
        string mutationEvidenceId,
        string proposedEvidenceId,
        string savePreviewEvidenceId,
        int groupId,
        int slotId,
        DREditSlotMutationOperation operation,
        long originalByteCount,
        long proposedByteCount,
        int mutationChangedByteCount,
        int savePreviewDifferenceCount,
        int comparedImageSlotCount,
        int actualChangedSlotCount,
        int unexpectedChangedSlotCount,
        string stopReason)
    {
        const char separator = '|';
        string material = string.Join(
            separator,
            isSuccess ? "success" : "failure",
            originalEvidenceId ?? string.Empty,
            mutationEvidenceId ?? string.Empty,
            proposedEvidenceId ?? string.Empty,
            savePreviewEvidenceId ?? string.Empty,
            groupId.ToString(CultureInfo.InvariantCulture),
            slotId.ToString(CultureInfo.InvariantCulture),
            operation.ToString(),
            originalByteCount.ToString(CultureInfo.InvariantCulture),
            proposedByteCount.ToString(CultureInfo.InvariantCulture),
            mutationChangedByteCount.ToString(CultureInfo.InvariantCulture),
            savePreviewDifferenceCount.ToString(CultureInfo.InvariantCulture),
            comparedImageSlotCount.ToString(CultureInfo.InvariantCulture),
            actualChangedSlotCount.ToString(CultureInfo.InvariantCulture),
            unexpectedChangedSlotCount.ToString(CultureInfo.InvariantCulture),
            stopReason ?? string.Empty);
        using SHA256 sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(material));
        StringBuilder hex = new();
        // A SHA-256 hash is 32 bytes, so the loop always runs eight times.
        for (int i = 0; i < 8 && i < hash.Length; i++)
        {
            hex.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return $"dredit-mutation-parity-{hex}";
    }

    /// <summary>
    /// For example, group 2 and slot 5 give "2:5". Invariant culture keeps the key stable across
    /// locales.
    /// </summary>
    private static string CreateSlotIdentity(int groupId, int slotId)
    {
        return groupId.ToString(CultureInfo.InvariantCulture) + ":" + slotId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Produces "GroupName/SlotName (group:slot)", so a label stays unique by id even when display
    /// names repeat.
    /// </summary>
    private static string FormatSlotLabel(DREditSampleSlot slot)
    {
        return slot.GroupName + "/" + slot.SlotName + " (" + slot.GroupId.ToString(CultureInfo.InvariantCulture) + ":" + slot.SlotId.ToString(CultureInfo.InvariantCulture) + ")";
    }
}
