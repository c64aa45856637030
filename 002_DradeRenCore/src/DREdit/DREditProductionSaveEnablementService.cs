/*
 * Decides whether DREdit production save may be enabled by reducing five pieces of upstream
 * evidence to pass flags: representative sample parity, mutation parity with its save preview, a
 * controlled dry run, a controlled write rehearsal and a rollback rehearsal. GetStopReason checks
 * those flags in a fixed order and returns the first blocking reason, and only an empty reason
 * makes the result ready. CreateEvidence packs the flags, the upstream evidence ids and the sample
 * counts into the returned record, along with a deterministic id hashed from them. The record
 * always says the WinUI save command must stay disabled until cutover, even when it is ready.
 */
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit;

public sealed class DREditProductionSaveEnablementService : IDREditProductionSaveEnablementService
{
    /// <summary>
    /// The stop reason a dry run must report to count as passed, because a correct dry run is
    /// expected to stop rather than succeed.
    /// </summary>
    private const string DryRunStopReason = "dredit-controlled-save-dry-run";

    public DREditProductionSaveEnablementEvidence Evaluate(
        DREditRepresentativeSampleParityReport representativeReport,
        DREditMutationParityEvidence mutationParity,
        DREditControlledSaveResult dryRunResult,
        DREditControlledSaveResult writeRehearsalResult,
        DREditRollbackRehearsalEvidence rollbackRehearsal)
    {
        // Passes only for a non-null report that succeeded, met its own required pass count and
        // had zero failed cases; for example, 3 passes against 2 required still fails here if 1
        // case failed.
        var representativeSamplesPassed = representativeReport is not null
            && representativeReport.IsSuccess
            && representativeReport.PassedCount >= representativeReport.RequiredPassingSampleCount
            && representativeReport.FailedCount == 0;
        // Comparing the null-conditional result with true makes this false when mutationParity is
        // null, and the && chain stops before any member is dereferenced.
        var mutationParityPassed = mutationParity?.IsSuccess == true
            && !mutationParity.HasUnexpectedSlotChanges
            && mutationParity.SelectedSlotChanged
            && mutationParity.UnselectedImageSlotsUnchanged;
        // A lifted comparison of null with 0 yields false, so a null mutationParity never reaches
        // SavePreviewDifferenceCount. Both the mutation and the preview must show at least one
        // change, so an empty edit cannot pass the save preview check.
        var savePreviewHasChanges = mutationParity?.MutationChangedByteCount > 0
            && mutationParity.SavePreviewDifferenceCount > 0;
        // The save preview passes only when it matches the mutation, still requires manual
        // confirmation, keeps the save command disabled and carries real changes.
        var savePreviewPassed = mutationParity?.SavePreviewMatchesMutation == true
            && mutationParity.SavePreviewRequiresManualConfirmation
            && mutationParity.SaveCommandRemainsDisabled
            && savePreviewHasChanges;

        // The dry run must leave every write indicator off: no backup, no destination or last-good
        // update, and zero on both byte counters.
        var dryRunNoWrite = dryRunResult is not null
            && !dryRunResult.BackupCreated
            && !dryRunResult.DestinationWritten
            && !dryRunResult.LastGoodUpdated
            && dryRunResult.BytesWritten == 0
            && dryRunResult.BackupBytesWritten == 0;
        // The success rule is inverted here: the dry run must report IsSuccess false with exactly
        // the dry-run stop reason. A dry run that succeeds, or stops for any other reason, fails
        // this check.
        var controlledDryRunPassed = dryRunResult is not null
            && !dryRunResult.IsSuccess
            && dryRunResult.StopReason == DryRunStopReason
            && dryRunNoWrite;
        // These three flags default to false for a null rehearsal, and they are reported one by
        // one even when the whole rehearsal check fails.
        var controlledWriteCreatedBackup = writeRehearsalResult?.BackupCreated ?? false;
        var controlledWriteUpdatedDestination = writeRehearsalResult?.DestinationWritten ?? false;
        var controlledWriteUpdatedLastGood = writeRehearsalResult?.LastGoodUpdated ?? false;
        // The null-forgiving operator below holds because IsSuccess == true has already shown that
        // writeRehearsalResult is non-null. Both byte counters must be positive and the rehearsal
        // must carry a non-blank evidence id.
        var controlledWriteRehearsalPassed = writeRehearsalResult?.IsSuccess == true
            && controlledWriteCreatedBackup
            && controlledWriteUpdatedDestination
            && controlledWriteUpdatedLastGood
            && writeRehearsalResult!.BytesWritten > 0
            && writeRehearsalResult.BackupBytesWritten > 0
            && !string.IsNullOrWhiteSpace(writeRehearsalResult.WrittenEvidenceId);
        // BackupMatchesOriginal, DestinationMatchesSaved and LastGoodMatchesSaved are copied into
        // the evidence later, but they play no part in this gate.
        var rollbackRehearsalPassed = rollbackRehearsal?.IsSuccess == true
            && rollbackRehearsal.RestorePreviewReady
            && rollbackRehearsal.ManualRestoreRequired
            && rollbackRehearsal.SourceCanBeRestoredFromBackup
            && rollbackRehearsal.RestoredLastGoodWouldMatchBackup;

        // The null inputs are passed next to their flags so GetStopReason can tell a missing input
        // apart from a failed one.
        var stopReason = GetStopReason(
            representativeReport,
            representativeSamplesPassed,
            mutationParity,
            mutationParityPassed,
            savePreviewPassed,
            dryRunResult,
            controlledDryRunPassed,
            writeRehearsalResult,
            controlledWriteRehearsalPassed,
            rollbackRehearsal,
            rollbackRehearsalPassed);
        // Production save counts as enabled only when no stop reason was found.
        var canEnableProductionSave = string.IsNullOrWhiteSpace(stopReason);
        var message = canEnableProductionSave
            ? "DREdit production save enablement evidence passed. Keep the WinUI save command disabled until cutover approval."
            : $"DREdit production save enablement evidence is blocked: {stopReason}.";

        return CreateEvidence(
            canEnableProductionSave,
            message,
            stopReason,
            representativeReport,
            mutationParity,
            dryRunResult,
            writeRehearsalResult,
            rollbackRehearsal,
            representativeSamplesPassed,
            mutationParityPassed,
            savePreviewPassed,
            savePreviewHasChanges,
            mutationParity?.SavePreviewRequiresManualConfirmation == true,
            mutationParity?.SaveCommandRemainsDisabled == true,
            controlledDryRunPassed,
            dryRunNoWrite,
            controlledWriteRehearsalPassed,
            controlledWriteCreatedBackup,
            controlledWriteUpdatedDestination,
            controlledWriteUpdatedLastGood,
            rollbackRehearsalPassed);
    }

    /// <summary>
    /// Checks the stages in this order: representative samples, mutation parity, dry run, write
    /// rehearsal, rollback rehearsal. For each stage the null check comes first, because the pass
    /// flag is also false for null input, so a missing input reports as missing rather than failed.
    /// Only the earliest problem is returned, a failed save preview reports as
    /// mutation-parity-failed, and an empty string means every stage passed.
    /// </summary>
    private static string GetStopReason(
        DREditRepresentativeSampleParityReport representativeReport,
        bool representativeSamplesPassed,
        DREditMutationParityEvidence mutationParity,
        bool mutationParityPassed,
        bool savePreviewPassed,
        DREditControlledSaveResult dryRunResult,
        bool controlledDryRunPassed,
        DREditControlledSaveResult writeRehearsalResult,
        bool controlledWriteRehearsalPassed,
        DREditRollbackRehearsalEvidence rollbackRehearsal,
        bool rollbackRehearsalPassed)
    {
        if (representativeReport is null)
        {
            return "dredit-production-save-enable-representative-samples-missing";
        }

        if (!representativeSamplesPassed)
        {
            return "dredit-production-save-enable-representative-samples-failed";
        }

        if (mutationParity is null)
        {
            return "dredit-production-save-enable-mutation-parity-missing";
        }

        if (!mutationParityPassed || !savePreviewPassed)
        {
            return "dredit-production-save-enable-mutation-parity-failed";
        }

        if (dryRunResult is null)
        {
            return "dredit-production-save-enable-dry-run-missing";
        }

        if (!controlledDryRunPassed)
        {
            return "dredit-production-save-enable-dry-run-failed";
        }

        if (writeRehearsalResult is null)
        {
            return "dredit-production-save-enable-write-rehearsal-missing";
        }

        if (!controlledWriteRehearsalPassed)
        {
            return "dredit-production-save-enable-write-rehearsal-failed";
        }

        if (rollbackRehearsal is null)
        {
            return "dredit-production-save-enable-rollback-rehearsal-missing";
        }

        if (!rollbackRehearsalPassed)
        {
            return "dredit-production-save-enable-rollback-rehearsal-failed";
        }

        return string.Empty;
    }

    private static DREditProductionSaveEnablementEvidence CreateEvidence(
        bool canEnableProductionSave,
        string message,
        string stopReason,
        DREditRepresentativeSampleParityReport representativeReport,
        DREditMutationParityEvidence mutationParity,
        DREditControlledSaveResult dryRunResult,
        DREditControlledSaveResult writeRehearsalResult,
        DREditRollbackRehearsalEvidence rollbackRehearsal,
        bool representativeSamplesPassed,
        bool mutationParityPassed,
        bool savePreviewPassed,
        bool savePreviewHasChanges,
        bool savePreviewRequiresManualConfirmation,
        bool savePreviewCommandDisabled,
        bool controlledDryRunPassed,
        bool controlledDryRunNoWrite,
        bool controlledWriteRehearsalPassed,
        bool controlledWriteCreatedBackup,
        bool controlledWriteUpdatedDestination,
        bool controlledWriteUpdatedLastGood,
        bool rollbackRehearsalPassed)
    {
        // Hashes the status word, the stop reason, the five upstream ids (empty for null inputs),
        // the sample counts and the flags, so the same inputs always give the same id and changing
        // any of them changes it.
        var evidenceId = CreateEvidenceId(
            canEnableProductionSave ? "ready" : "blocked",
            stopReason,
            representativeReport?.EvidenceId ?? string.Empty,
            mutationParity?.EvidenceId ?? string.Empty,
            dryRunResult?.EvidenceId ?? string.Empty,
            writeRehearsalResult?.EvidenceId ?? string.Empty,
            rollbackRehearsal?.EvidenceId ?? string.Empty,
            representativeReport?.PassedCount ?? 0,
            representativeReport?.FailedCount ?? 0,
            mutationParityPassed,
            savePreviewPassed,
            savePreviewHasChanges,
            savePreviewRequiresManualConfirmation,
            savePreviewCommandDisabled,
            controlledDryRunPassed,
            controlledDryRunNoWrite,
            controlledWriteRehearsalPassed,
            controlledWriteCreatedBackup,
            controlledWriteUpdatedDestination,
            controlledWriteUpdatedLastGood,
            rollbackRehearsalPassed,
            rollbackRehearsal?.BackupMatchesOriginal ?? false,
            rollbackRehearsal?.DestinationMatchesSaved ?? false,
            rollbackRehearsal?.LastGoodMatchesSaved ?? false);

        // Missing inputs show up as empty ids, zero counts and false flags rather than as nulls.
        return new DREditProductionSaveEnablementEvidence(
            canEnableProductionSave,
            winUiSaveCommandMustRemainDisabledUntilCutover: true,
            message,
            representativeReport?.EvidenceId ?? string.Empty,
            mutationParity?.EvidenceId ?? string.Empty,
            dryRunResult?.EvidenceId ?? string.Empty,
            writeRehearsalResult?.EvidenceId ?? string.Empty,
            rollbackRehearsal?.EvidenceId ?? string.Empty,
            representativeReport?.PassedCount ?? 0,
            representativeReport?.FailedCount ?? 0,
            mutationParityPassed,
            savePreviewPassed,
            savePreviewHasChanges,
            savePreviewRequiresManualConfirmation,
            savePreviewCommandDisabled,
            controlledDryRunPassed,
            controlledDryRunNoWrite,
            controlledWriteRehearsalPassed,
            controlledWriteCreatedBackup,
            controlledWriteUpdatedDestination,
            controlledWriteUpdatedLastGood,
            rollbackRehearsalPassed,
            rollbackRehearsal?.BackupMatchesOriginal ?? false,
            rollbackRehearsal?.DestinationMatchesSaved ?? false,
            rollbackRehearsal?.LastGoodMatchesSaved ?? false,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Each part is turned into text with the invariant culture, so booleans become True or False
    /// and numbers do not depend on the machine locale; null parts become empty strings. The parts
    /// are joined with |, hashed with SHA-256, and the first 8 hash bytes are appended to the fixed
    /// prefix as 16 lowercase hex digits.
    /// </summary>
    private static string CreateEvidenceId(params object[] parts)
    {
        var value = string.Join("|", parts.Select(part => Convert.ToString(part, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty));
        var bytes = Encoding.UTF8.GetBytes(value);
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(bytes);
        var builder = new StringBuilder("dredit-production-save-enable-", 15 + 32);
        for (var i = 0; i < 8; i++)
        {
            builder.Append(hash[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }
}
