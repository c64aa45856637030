/*
 * Checks that a successful controlled save left behind enough to roll back: the backup must hold
 * the expected original bytes, and both the destination and its .lastgood copy must hold the
 * expected saved bytes. Evaluate runs a fixed chain of guards and returns at the first one that
 * fails. The chain covers the request, the save result and its success flag, non-empty expected
 * bytes, file existence, readability, byte equality and finally the manual-confirmation flag.
 * Every outcome, pass or fail, goes through CreateEvidence, which copies the paths from the save
 * result and stamps a hash-based evidence id over the stop reason, flags and counts. The request
 * and evidence types are immutable snapshots that replace nulls with empty values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit
{
    public interface IDREditRollbackRehearsalService
    {
        /// <summary>
        /// Every guard in the implementation reports its failure through the returned evidence's
        /// IsSuccess and StopReason instead of throwing, so callers must inspect the result.
        /// </summary>
        DREditRollbackRehearsalEvidence Evaluate(DREditRollbackRehearsalRequest request);
    }

    /// <summary>
    /// Bundles the save result to check with the exact bytes the backup and the saved files are
    /// expected to contain.
    /// </summary>
    public sealed class DREditRollbackRehearsalRequest
    {
        /// <summary>
        /// requireManualRestoreConfirmation defaults to true; passing false makes Evaluate stop
        /// with a manual-confirmation failure even when every file matches.
        /// </summary>
        public DREditRollbackRehearsalRequest(
            DREditControlledSaveResult saveResult,
            IReadOnlyList<byte> expectedOriginalBytes,
            IReadOnlyList<byte> expectedSavedBytes,
            bool requireManualRestoreConfirmation = true)
        {
            SaveResult = saveResult;
            // ToArray takes a private copy, so later edits to the caller's list cannot change the
            // request; a null list becomes an empty array, which Evaluate reports as a
            // missing-bytes failure.
            ExpectedOriginalBytes = expectedOriginalBytes?.ToArray() ?? Array.Empty<byte>();
            ExpectedSavedBytes = expectedSavedBytes?.ToArray() ?? Array.Empty<byte>();
            RequireManualRestoreConfirmation = requireManualRestoreConfirmation;
        }

        public DREditControlledSaveResult SaveResult { get; }

        public IReadOnlyList<byte> ExpectedOriginalBytes { get; }

        public IReadOnlyList<byte> ExpectedSavedBytes { get; }

        public bool RequireManualRestoreConfirmation { get; }
    }

    /// <summary>
    /// Immutable outcome of one rehearsal, holding the three paths, the availability and match
    /// flags, the byte counts and a hash-based id; StopReason is empty only for a passing
    /// rehearsal.
    /// </summary>
    public sealed class DREditRollbackRehearsalEvidence
    {
        public DREditRollbackRehearsalEvidence(
            bool isSuccess,
            string message,
            string backupPath,
            string destinationPath,
            string lastGoodPath,
            string controlledSaveEvidenceId,
            bool backupAvailable,
            bool destinationAvailable,
            bool lastGoodAvailable,
            bool backupMatchesOriginal,
            bool destinationMatchesSaved,
            bool lastGoodMatchesSaved,
            bool restorePreviewReady,
            bool manualRestoreRequired,
            bool sourceCanBeRestoredFromBackup,
            bool restoredLastGoodWouldMatchBackup,
            long originalByteCount,
            long savedByteCount,
            string evidenceId,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Message = message ?? string.Empty;
            BackupPath = backupPath ?? string.Empty;
            DestinationPath = destinationPath ?? string.Empty;
            LastGoodPath = lastGoodPath ?? string.Empty;
            ControlledSaveEvidenceId = controlledSaveEvidenceId ?? string.Empty;
            BackupAvailable = backupAvailable;
            DestinationAvailable = destinationAvailable;
            LastGoodAvailable = lastGoodAvailable;
            BackupMatchesOriginal = backupMatchesOriginal;
            DestinationMatchesSaved = destinationMatchesSaved;
            LastGoodMatchesSaved = lastGoodMatchesSaved;
            RestorePreviewReady = restorePreviewReady;
            ManualRestoreRequired = manualRestoreRequired;
            SourceCanBeRestoredFromBackup = sourceCanBeRestoredFromBackup;
            RestoredLastGoodWouldMatchBackup = restoredLastGoodWouldMatchBackup;
            // Negative counts are clamped to zero; the service itself passes array lengths or the
            // default 0.
            OriginalByteCount = Math.Max(0, originalByteCount);
            SavedByteCount = Math.Max(0, savedByteCount);
            EvidenceId = evidenceId ?? string.Empty;
            StopReason = stopReason ?? string.Empty;
        }

        public bool IsSuccess { get; }

        public string Message { get; }

        public string BackupPath { get; }

        public string DestinationPath { get; }

        public string LastGoodPath { get; }

        public string ControlledSaveEvidenceId { get; }

        public bool BackupAvailable { get; }

        public bool DestinationAvailable { get; }

        public bool LastGoodAvailable { get; }

        public bool BackupMatchesOriginal { get; }

        public bool DestinationMatchesSaved { get; }

        public bool LastGoodMatchesSaved { get; }

        public bool RestorePreviewReady { get; }

        public bool ManualRestoreRequired { get; }

        public bool SourceCanBeRestoredFromBackup { get; }

        public bool RestoredLastGoodWouldMatchBackup { get; }

        public long OriginalByteCount { get; }

        public long SavedByteCount { get; }

        public string EvidenceId { get; }

        /// <summary>
        /// Holds one of the fixed "dredit-rollback-rehearsal-..." codes on failure, which callers
        /// can branch on, while Message carries the human-readable text.
        /// </summary>
        public string StopReason { get; }
    }

    public sealed class DREditRollbackRehearsalService : IDREditRollbackRehearsalService
    {
        /// <summary>
        /// Guards run cheapest first: in-memory checks, then File.Exists, then full reads, then
        /// byte comparisons. Each failure carries only the facts established so far. For example, a
        /// missing destination reports backupAvailable true because the backup check already
        /// passed, while all match flags stay at their false defaults.
        /// </summary>
        public DREditRollbackRehearsalEvidence Evaluate(DREditRollbackRehearsalRequest request)
        {
            // With no request there is no save result either, so the evidence gets empty paths and
            // an empty controlled-save id.
            if (request == null)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal request is required.",
                    "dredit-rollback-rehearsal-request-missing",
                    null);
            }

            var saveResult = request.SaveResult;
            if (saveResult == null)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal needs a controlled save result.",
                    "dredit-rollback-rehearsal-save-result-missing",
                    null);
            }

            // Only a successful controlled save is rehearsed; the save result is still passed
            // along so the failure records its paths.
            if (!saveResult.IsSuccess)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal requires a successful controlled save rehearsal.",
                    "dredit-rollback-rehearsal-controlled-save-not-success",
                    saveResult);
            }

            // An empty expected original is rejected because the comparisons below would then
            // accept an empty backup.
            var originalBytes = request.ExpectedOriginalBytes.ToArray();
            if (originalBytes.Length == 0)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal needs the expected original sample bytes.",
                    "dredit-rollback-rehearsal-expected-original-missing",
                    saveResult);
            }

            var savedBytes = request.ExpectedSavedBytes.ToArray();
            if (savedBytes.Length == 0)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal needs the expected saved sample bytes.",
                    "dredit-rollback-rehearsal-expected-saved-missing",
                    saveResult,
                    originalByteCount: originalBytes.Length);
            }

            var backupPath = saveResult.BackupPath;
            var destinationPath = saveResult.DestinationPath;
            var lastGoodPath = saveResult.LastGoodPath;

            // All three existence checks run before any is reported, so a missing backup still
            // records whether the destination and .lastgood files were present.
            var backupExists = File.Exists(backupPath);
            var destinationExists = File.Exists(destinationPath);
            var lastGoodExists = File.Exists(lastGoodPath);

            if (!backupExists)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal could not find the controlled save backup.",
                    "dredit-rollback-rehearsal-backup-missing",
                    saveResult,
                    destinationAvailable: destinationExists,
                    lastGoodAvailable: lastGoodExists,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            // From here on the checks that already passed are hard-coded as true rather than
            // re-reading the earlier variables.
            if (!destinationExists)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal could not find the saved destination file.",
                    "dredit-rollback-rehearsal-destination-missing",
                    saveResult,
                    backupAvailable: true,
                    lastGoodAvailable: lastGoodExists,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            if (!lastGoodExists)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal could not find the refreshed .lastgood file.",
                    "dredit-rollback-rehearsal-lastgood-missing",
                    saveResult,
                    backupAvailable: true,
                    destinationAvailable: true,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            // Files are read only after all three are known to exist; a file removed or locked
            // between the two steps is reported as a read failure carrying the exception text.
            if (!TryReadFile(
                    backupPath,
                    out var backupBytes,
                    out var readBackupFailureMessage))
            {
                return CreateEvidence(
                    false,
                    readBackupFailureMessage,
                    "dredit-rollback-rehearsal-backup-read-failed",
                    saveResult,
                    backupAvailable: true,
                    destinationAvailable: true,
                    lastGoodAvailable: true,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            if (!TryReadFile(
                    destinationPath,
                    out var destinationBytes,
                    out var readDestinationFailureMessage))
            {
                return CreateEvidence(
                    false,
                    readDestinationFailureMessage,
                    "dredit-rollback-rehearsal-destination-read-failed",
                    saveResult,
                    backupAvailable: true,
                    destinationAvailable: true,
                    lastGoodAvailable: true,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            if (!TryReadFile(
                    lastGoodPath,
                    out var lastGoodBytes,
                    out var readLastGoodFailureMessage))
            {
                return CreateEvidence(
                    false,
                    readLastGoodFailureMessage,
                    "dredit-rollback-rehearsal-lastgood-read-failed",
                    saveResult,
                    backupAvailable: true,
                    destinationAvailable: true,
                    lastGoodAvailable: true,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            // SequenceEqual compares length and every byte, so a file that differs only by a
            // trailing byte counts as a mismatch.
            var backupMatchesOriginal = backupBytes.SequenceEqual(originalBytes);
            var destinationMatchesSaved = destinationBytes.SequenceEqual(savedBytes);
            var lastGoodMatchesSaved = lastGoodBytes.SequenceEqual(savedBytes);
            var manualRestoreRequired = request.RequireManualRestoreConfirmation;

            var allEvidenceMatches =
                backupMatchesOriginal &&
                destinationMatchesSaved &&
                lastGoodMatchesSaved;

            // A matching backup equals the original bytes, which were checked to be non-empty. At
            // this point restorePreviewReady therefore equals allEvidenceMatches, and
            // sourceCanBeRestoredFromBackup equals both.
            var restorePreviewReady =
                allEvidenceMatches &&
                backupBytes.Length > 0;

            var sourceCanBeRestoredFromBackup =
                restorePreviewReady &&
                backupMatchesOriginal;

            // Mismatches are reported in the order backup, destination, .lastgood. Each failure
            // records the real match state of the files not yet ruled out, but forces the preview
            // and restore flags to false.
            if (!backupMatchesOriginal)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal backup bytes do not match the expected original sample bytes.",
                    "dredit-rollback-rehearsal-backup-mismatch",
                    saveResult,
                    backupAvailable: true,
                    destinationAvailable: true,
                    lastGoodAvailable: true,
                    backupMatchesOriginal: false,
                    destinationMatchesSaved: destinationMatchesSaved,
                    lastGoodMatchesSaved: lastGoodMatchesSaved,
                    restorePreviewReady: false,
                    manualRestoreRequired: manualRestoreRequired,
                    sourceCanBeRestoredFromBackup: false,
                    restoredLastGoodWouldMatchBackup: false,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            // Reaching here means the backup matched, so only the .lastgood result is still taken
            // from the comparison.
            if (!destinationMatchesSaved)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal destination bytes do not match the expected saved sample bytes.",
                    "dredit-rollback-rehearsal-destination-mismatch",
                    saveResult,
                    backupAvailable: true,
                    destinationAvailable: true,
                    lastGoodAvailable: true,
                    backupMatchesOriginal: true,
                    destinationMatchesSaved: false,
                    lastGoodMatchesSaved: lastGoodMatchesSaved,
                    restorePreviewReady: false,
                    manualRestoreRequired: manualRestoreRequired,
                    sourceCanBeRestoredFromBackup: false,
                    restoredLastGoodWouldMatchBackup: false,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            if (!lastGoodMatchesSaved)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal .lastgood bytes do not match the expected saved sample bytes.",
                    "dredit-rollback-rehearsal-lastgood-mismatch",
                    saveResult,
                    backupAvailable: true,
                    destinationAvailable: true,
                    lastGoodAvailable: true,
                    backupMatchesOriginal: true,
                    destinationMatchesSaved: true,
                    lastGoodMatchesSaved: false,
                    restorePreviewReady: false,
                    manualRestoreRequired: manualRestoreRequired,
                    sourceCanBeRestoredFromBackup: false,
                    restoredLastGoodWouldMatchBackup: false,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            // Reaching here means every file matched, so the preview and restore flags come out
            // true. The rehearsal still fails, because the request asked for restore without
            // manual confirmation.
            if (!manualRestoreRequired)
            {
                return CreateEvidence(
                    false,
                    "DREdit rollback rehearsal must keep restore behind manual confirmation.",
                    "dredit-rollback-rehearsal-manual-confirmation-missing",
                    saveResult,
                    backupAvailable: true,
                    destinationAvailable: true,
                    lastGoodAvailable: true,
                    backupMatchesOriginal: true,
                    destinationMatchesSaved: true,
                    lastGoodMatchesSaved: true,
                    restorePreviewReady: allEvidenceMatches,
                    manualRestoreRequired: false,
                    sourceCanBeRestoredFromBackup: restorePreviewReady,
                    restoredLastGoodWouldMatchBackup: restorePreviewReady && sourceCanBeRestoredFromBackup,
                    originalByteCount: originalBytes.Length,
                    savedByteCount: savedBytes.Length);
            }

            var restoredLastGoodWouldMatchBackup =
                restorePreviewReady &&
                sourceCanBeRestoredFromBackup;

            // The only success path: every file matches and manual confirmation is kept, so every
            // flag comes out true and the stop reason is empty.
            return CreateEvidence(
                true,
                "DREdit rollback rehearsal passed: backup, destination, and .lastgood files match the expected restore contract.",
                string.Empty,
                saveResult,
                backupAvailable: true,
                destinationAvailable: true,
                lastGoodAvailable: true,
                backupMatchesOriginal: true,
                destinationMatchesSaved: true,
                lastGoodMatchesSaved: true,
                restorePreviewReady: allEvidenceMatches,
                manualRestoreRequired: true,
                sourceCanBeRestoredFromBackup: restorePreviewReady,
                restoredLastGoodWouldMatchBackup: restoredLastGoodWouldMatchBackup,
                originalByteCount: originalBytes.Length,
                savedByteCount: savedBytes.Length);
        }

        /// <summary>
        /// Optional flags default to false and counts to 0, so early failures name only what they
        /// know. Paths and the controlled-save id come from the save result, or are empty when it
        /// is null.
        /// </summary>
        private static DREditRollbackRehearsalEvidence CreateEvidence(
            bool isSuccess,
            string message,
            string stopReason,
            DREditControlledSaveResult saveResult,
            bool backupAvailable = false,
            bool destinationAvailable = false,
            bool lastGoodAvailable = false,
            bool backupMatchesOriginal = false,
            bool destinationMatchesSaved = false,
            bool lastGoodMatchesSaved = false,
            bool restorePreviewReady = false,
            bool manualRestoreRequired = false,
            bool sourceCanBeRestoredFromBackup = false,
            bool restoredLastGoodWouldMatchBackup = false,
            long originalByteCount = 0,
            long savedByteCount = 0)
        {
            var backupPath = saveResult?.BackupPath ?? string.Empty;
            var destinationPath = saveResult?.DestinationPath ?? string.Empty;
            var lastGoodPath = saveResult?.LastGoodPath ?? string.Empty;
            var controlledSaveEvidenceId = saveResult?.EvidenceId ?? string.Empty;

            // The id covers the outcome, stop reason, controlled-save id, the three paths, all ten
            // flags and both counts, in this fixed order. The message is left out, so two read
            // failures differing only in exception text share an id.
            var evidenceId = CreateEvidenceId(
                isSuccess ? "success" : "failure",
                stopReason,
                controlledSaveEvidenceId,
                backupPath,
                destinationPath,
                lastGoodPath,
                backupAvailable,
                destinationAvailable,
                lastGoodAvailable,
                backupMatchesOriginal,
                destinationMatchesSaved,
                lastGoodMatchesSaved,
                restorePreviewReady,
                manualRestoreRequired,
                sourceCanBeRestoredFromBackup,
                restoredLastGoodWouldMatchBackup,
                originalByteCount,
                savedByteCount);

            return new DREditRollbackRehearsalEvidence(
                isSuccess,
                message,
                backupPath,
                destinationPath,
                lastGoodPath,
                controlledSaveEvidenceId,
                backupAvailable,
                destinationAvailable,
                lastGoodAvailable,
                backupMatchesOriginal,
                destinationMatchesSaved,
                lastGoodMatchesSaved,
                restorePreviewReady,
                manualRestoreRequired,
                sourceCanBeRestoredFromBackup,
                restoredLastGoodWouldMatchBackup,
                originalByteCount,
                savedByteCount,
                evidenceId,
                stopReason);
        }

        /// <summary>
        /// Only IOException and UnauthorizedAccessException become a false return with an empty
        /// array and a message naming the path; any other exception from File.ReadAllBytes reaches
        /// the caller.
        /// </summary>
        private static bool TryReadFile(
            string path,
            out byte[] bytes,
            out string message)
        {
            try
            {
                bytes = File.ReadAllBytes(path);
                message = string.Empty;
                return true;
            }
            catch (IOException exception)
            {
                bytes = Array.Empty<byte>();
                message = $"DREdit rollback rehearsal could not read '{path}': {exception.Message}";
                return false;
            }
            catch (UnauthorizedAccessException exception)
            {
                bytes = Array.Empty<byte>();
                message = $"DREdit rollback rehearsal could not read '{path}': {exception.Message}";
                return false;
            }
        }

        /// <summary>
        /// Each part is formatted with the invariant culture, so booleans become "True" or "False"
        /// and numbers carry no group separators. A null part becomes an empty segment. The parts
        /// are joined with "|", hashed with SHA-256 over UTF-8, and the first 8 hash bytes are
        /// kept.
        /// </summary>
        private static string CreateEvidenceId(params object[] parts)
        {
            var raw = string.Join(
                "|",
                parts.Select(part => Convert.ToString(part, CultureInfo.InvariantCulture) ?? string.Empty));

            var bytes = Encoding.UTF8.GetBytes(raw);
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(bytes);
            var builder = new StringBuilder("dredit-rollback-rehearsal-");
            // Eight bytes at two lowercase hex digits each give 16 characters after the prefix, so
            // the id always has the form "dredit-rollback-rehearsal-" plus 16 hex digits.
            for (var index = 0; index < 8; index++)
            {
                builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }
    }
}
