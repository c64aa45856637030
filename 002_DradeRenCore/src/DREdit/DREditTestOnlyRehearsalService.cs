/*
 * Rehearses a DREdit sample save inside a folder under the system temp directory and returns one
 * evidence record showing how far the rehearsal got. Run checks the request and its source
 * evidence, then copies the original bytes to a freshly named temp file and rebuilds evidence for
 * that copy. It passes that evidence and the proposed bytes to the controlled save service, then
 * has the rollback rehearsal service evaluate the save result. Last, it rereads the real source
 * file to confirm its bytes still match the loaded evidence. Every return goes through
 * CreateEvidence, which also derives a hashed evidence id from the outcome, stop reason, paths,
 * ids, flags and byte counts.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit;

public sealed class DREditTestOnlyRehearsalService : IDREditTestOnlyRehearsalService
{
    /// <summary>
    /// The three collaborators run in a fixed order inside Run: sample evidence first, then
    /// controlled save, then rollback rehearsal. Each later step consumes the result of the one
    /// before.
    /// </summary>
    private readonly IDREditSampleEvidenceService sampleEvidenceService;
    private readonly IDREditControlledSaveService controlledSaveService;
    private readonly IDREditRollbackRehearsalService rollbackRehearsalService;

    /// <summary>
    /// Builds the whole chain from default implementations, so callers need no arguments.
    /// </summary>
    public DREditTestOnlyRehearsalService()
        : this(new DREditSampleEvidenceService())
    {
    }

    /// <summary>
    /// The same sample evidence service instance is handed to the default controlled save service,
    /// so both steps work from one evidence builder.
    /// </summary>
    public DREditTestOnlyRehearsalService(IDREditSampleEvidenceService sampleEvidenceService)
        : this(
            sampleEvidenceService,
            new DREditControlledSaveService(sampleEvidenceService),
            new DREditRollbackRehearsalService())
    {
    }

    public DREditTestOnlyRehearsalService(
        IDREditSampleEvidenceService sampleEvidenceService,
        IDREditControlledSaveService controlledSaveService,
        IDREditRollbackRehearsalService rollbackRehearsalService)
    {
        // Null collaborators fail here at construction rather than partway through a rehearsal in
        // Run.
        this.sampleEvidenceService = sampleEvidenceService ?? throw new ArgumentNullException(nameof(sampleEvidenceService));
        this.controlledSaveService = controlledSaveService ?? throw new ArgumentNullException(nameof(controlledSaveService));
        this.rollbackRehearsalService = rollbackRehearsalService ?? throw new ArgumentNullException(nameof(rollbackRehearsalService));
    }

    public DREditTestOnlyRehearsalEvidence Run(DREditTestOnlyRehearsalRequest request)
    {
        // A missing request cannot go through CreateStoppedForRequest, because that helper reads
        // the request. This branch fills every field with empty values and zero counts instead.
        if (request is null)
        {
            return CreateEvidence(
                false,
                "DREdit test-only rehearsal request is required.",
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                false,
                false,
                false,
                false,
                false,
                0,
                0,
                null,
                null,
                "dredit-test-only-rehearsal-request-missing");
        }

        var sourceEvidence = request.SourceEvidence;
        if (sourceEvidence is null)
        {
            return CreateStoppedForRequest(
                "DREdit sample evidence is required before a test-only rehearsal can run.",
                request,
                "dredit-test-only-rehearsal-source-evidence-missing");
        }

        if (!sourceEvidence.IsSuccess)
        {
            return CreateStoppedForRequest(
                "DREdit test-only rehearsal requires successful source sample evidence.",
                request,
                "dredit-test-only-rehearsal-source-evidence-failed");
        }

        if (sourceEvidence.UsedLastGood)
        {
            return CreateStoppedForRequest(
                "DREdit test-only rehearsal is blocked because the loaded source came from a read-only .lastgood fallback.",
                request,
                "dredit-test-only-rehearsal-lastgood-source-readonly");
        }

        // The array is a snapshot used three ways: it is written to the temp copy, it is given to
        // rollback evaluation, and it is compared at the end with what is on disk at the real
        // source path.
        var originalBytes = sourceEvidence.SourceBytes.ToArray();
        if (originalBytes.Length == 0)
        {
            return CreateStoppedForRequest(
                "DREdit test-only rehearsal needs the original sample bytes.",
                request,
                "dredit-test-only-rehearsal-original-bytes-missing");
        }

        var proposedBytes = request.ProposedBytes.ToArray();
        if (proposedBytes.Length == 0)
        {
            return CreateStoppedForRequest(
                "DREdit test-only rehearsal needs proposed sample bytes.",
                request,
                "dredit-test-only-rehearsal-proposed-bytes-missing");
        }

        // A proposal identical to the original byte for byte would make the save and the rollback
        // meaningless, so it stops here. For example, two identical 512-byte arrays end with
        // reason no-changes.
        if (proposedBytes.AsSpan().SequenceEqual(originalBytes))
        {
            return CreateStoppedForRequest(
                "DREdit test-only rehearsal needs a proposed sample with binary changes.",
                request,
                "dredit-test-only-rehearsal-no-changes");
        }

        if (string.IsNullOrWhiteSpace(request.TestOnlyRootPath))
        {
            return CreateStoppedForRequest(
                "DREdit test-only rehearsal needs an explicit temp root path.",
                request,
                "dredit-test-only-rehearsal-root-missing");
        }

        // Normalizing gives a full path that always ends in a separator, so the prefix test
        // further down compares whole folder names only.
        if (!TryNormalizeDirectory(request.TestOnlyRootPath, out var normalizedTestRoot, out var rootMessage))
        {
            return CreateStoppedForRequest(
                rootMessage,
                request,
                "dredit-test-only-rehearsal-root-invalid");
        }

        if (!TryNormalizeDirectory(Path.GetTempPath(), out var normalizedTempRoot, out var tempMessage))
        {
            return CreateStoppedForRequest(
                tempMessage,
                request,
                "dredit-test-only-rehearsal-temp-root-invalid");
        }

        // Both paths end in a separator, so a sibling folder cannot pass. For example, a root of
        // C:\Temp2\ does not start with C:\Temp\, but C:\Temp\run\ does. The comparison ignores
        // case.
        if (!normalizedTestRoot.StartsWith(normalizedTempRoot, StringComparison.OrdinalIgnoreCase))
        {
            return CreateStoppedForRequest(
                "DREdit test-only rehearsal root must be under the system temp directory.",
                request,
                "dredit-test-only-rehearsal-root-not-temp");
        }

        // Produces root\DREdit\<sanitized evidence id>\<32 hex digit GUID>. The new GUID gives
        // each run its own folder, so repeated runs for the same evidence do not overwrite each
        // other.
        var destinationDirectory = Path.Combine(
            normalizedTestRoot,
            "DREdit",
            SanitizeFileName(sourceEvidence.EvidenceId),
            Guid.NewGuid().ToString("N"));
        var destinationPath = Path.Combine(destinationDirectory, GetSafeSampleFileName(sourceEvidence.SourcePath));

        // The check resolves the combined path in full, so pieces taken from the evidence id or
        // the source file name are judged after resolution. A failure here reports the destination
        // as not under the root, and every progress flag is false.
        if (!IsUnderDirectory(destinationPath, normalizedTestRoot))
        {
            return CreateEvidence(
                false,
                "DREdit test-only rehearsal destination could not be proven to stay under the temp root.",
                sourceEvidence.SourcePath,
                normalizedTestRoot,
                destinationPath,
                string.Empty,
                string.Empty,
                sourceEvidence.EvidenceId,
                string.Empty,
                string.Empty,
                string.Empty,
                false,
                false,
                false,
                false,
                false,
                originalBytes.Length,
                proposedBytes.Length,
                null,
                null,
                "dredit-test-only-rehearsal-destination-not-under-root");
        }

        // This is a separate guard from the temp-root test. If the real source itself lived under
        // the temp root, a case-insensitive match would stop the run before anything is written.
        // The under-root flag is true in this result because the previous check passed.
        if (PathsEqual(destinationPath, sourceEvidence.SourcePath))
        {
            return CreateEvidence(
                false,
                "DREdit test-only rehearsal refused to use the real source file as its destination.",
                sourceEvidence.SourcePath,
                normalizedTestRoot,
                destinationPath,
                string.Empty,
                string.Empty,
                sourceEvidence.EvidenceId,
                string.Empty,
                string.Empty,
                string.Empty,
                false,
                true,
                false,
                false,
                false,
                originalBytes.Length,
                proposedBytes.Length,
                null,
                null,
                "dredit-test-only-rehearsal-destination-matches-source");
        }

        try
        {
            // Only I/O and access errors become a stop result. Any other exception thrown while
            // creating the folder or writing the copy propagates out of Run.
            Directory.CreateDirectory(destinationDirectory);
            File.WriteAllBytes(destinationPath, originalBytes);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return CreateEvidence(
                false,
                "DREdit test-only rehearsal could not create the temp destination: " + ex.Message,
                sourceEvidence.SourcePath,
                normalizedTestRoot,
                destinationPath,
                string.Empty,
                string.Empty,
                sourceEvidence.EvidenceId,
                string.Empty,
                string.Empty,
                string.Empty,
                false,
                true,
                false,
                false,
                false,
                originalBytes.Length,
                proposedBytes.Length,
                null,
                null,
                "dredit-test-only-rehearsal-source-copy-failed");
        }

        // Evidence is built from the in-memory original bytes, labelled with the temp destination
        // path. The false flag marks it as not a last-good load, which matches the .lastgood check
        // made before the copy.
        var destinationEvidence = sampleEvidenceService.BuildEvidenceFromBytes(
            originalBytes,
            destinationPath,
            false);
        // From here on, the copied flag is true in every result, because the temp file already
        // holds the original bytes.
        if (!destinationEvidence.IsSuccess)
        {
            return CreateEvidence(
                false,
                "DREdit test-only rehearsal could not create valid evidence from the temp destination copy.",
                sourceEvidence.SourcePath,
                normalizedTestRoot,
                destinationPath,
                string.Empty,
                string.Empty,
                sourceEvidence.EvidenceId,
                destinationEvidence.EvidenceId,
                string.Empty,
                string.Empty,
                true,
                true,
                false,
                false,
                false,
                originalBytes.Length,
                proposedBytes.Length,
                null,
                null,
                "dredit-test-only-rehearsal-temp-evidence-failed");
        }

        // The save targets the temp copy: both the rebuilt destination evidence and the
        // destination path point there, never at the real source. The fixed text and the true flag
        // are passed as shown, and the timestamp comes from the request.
        var controlledSaveResult = controlledSaveService.Save(new DREditControlledSaveRequest(
            destinationEvidence,
            proposedBytes,
            "SAVE DREDIT SAMPLE",
            true,
            request.Timestamp,
            destinationPath));
        // When the save fails, its own message replaces this service's message. Its backup path,
        // last-good path and evidence ids are still carried into the record, along with the full
        // save result.
        if (!controlledSaveResult.IsSuccess)
        {
            return CreateEvidence(
                false,
                controlledSaveResult.Message,
                sourceEvidence.SourcePath,
                normalizedTestRoot,
                destinationPath,
                controlledSaveResult.BackupPath,
                controlledSaveResult.LastGoodPath,
                sourceEvidence.EvidenceId,
                controlledSaveResult.ProposedEvidenceId,
                controlledSaveResult.EvidenceId,
                string.Empty,
                true,
                true,
                false,
                false,
                false,
                originalBytes.Length,
                proposedBytes.Length,
                controlledSaveResult,
                null,
                "dredit-test-only-rehearsal-controlled-save-failed");
        }

        // Rollback is judged from the save result together with both byte arrays, so it can
        // compare what was saved against what came before.
        var rollbackRehearsal = rollbackRehearsalService.Evaluate(new DREditRollbackRehearsalRequest(
            controlledSaveResult,
            originalBytes,
            proposedBytes,
            true));
        if (!rollbackRehearsal.IsSuccess)
        {
            return CreateEvidence(
                false,
                rollbackRehearsal.Message,
                sourceEvidence.SourcePath,
                normalizedTestRoot,
                destinationPath,
                controlledSaveResult.BackupPath,
                controlledSaveResult.LastGoodPath,
                sourceEvidence.EvidenceId,
                controlledSaveResult.ProposedEvidenceId,
                controlledSaveResult.EvidenceId,
                rollbackRehearsal.EvidenceId,
                true,
                true,
                true,
                false,
                false,
                originalBytes.Length,
                proposedBytes.Length,
                controlledSaveResult,
                rollbackRehearsal,
                "dredit-test-only-rehearsal-rollback-failed");
        }

        // Reading the real file only after the save and the rollback means any change to it during
        // those steps shows up here. A read error is reported separately from a plain mismatch.
        if (!TryVerifyRealSourceUnchanged(sourceEvidence.SourcePath, originalBytes, out var realSourceUnchanged, out var sourceVerificationMessage))
        {
            return CreateEvidence(
                false,
                sourceVerificationMessage,
                sourceEvidence.SourcePath,
                normalizedTestRoot,
                destinationPath,
                controlledSaveResult.BackupPath,
                controlledSaveResult.LastGoodPath,
                sourceEvidence.EvidenceId,
                controlledSaveResult.ProposedEvidenceId,
                controlledSaveResult.EvidenceId,
                rollbackRehearsal.EvidenceId,
                true,
                true,
                true,
                true,
                false,
                originalBytes.Length,
                proposedBytes.Length,
                controlledSaveResult,
                rollbackRehearsal,
                "dredit-test-only-rehearsal-real-source-check-failed");
        }

        // The read worked but the bytes differ from the snapshot taken at the start. Every earlier
        // flag stays true, and only the real-source-unchanged flag is false.
        if (!realSourceUnchanged)
        {
            return CreateEvidence(
                false,
                "DREdit test-only rehearsal stopped because the real source bytes no longer match the loaded evidence.",
                sourceEvidence.SourcePath,
                normalizedTestRoot,
                destinationPath,
                controlledSaveResult.BackupPath,
                controlledSaveResult.LastGoodPath,
                sourceEvidence.EvidenceId,
                controlledSaveResult.ProposedEvidenceId,
                controlledSaveResult.EvidenceId,
                rollbackRehearsal.EvidenceId,
                true,
                true,
                true,
                true,
                false,
                originalBytes.Length,
                proposedBytes.Length,
                controlledSaveResult,
                rollbackRehearsal,
                "dredit-test-only-rehearsal-real-source-changed");
        }

        // This is the only result with all five progress flags true and an empty stop reason.
        return CreateEvidence(
            true,
            "DREdit test-only rehearsal passed with temp destination write, backup, lastgood refresh, and rollback evidence. The real sample was not written.",
            sourceEvidence.SourcePath,
            normalizedTestRoot,
            destinationPath,
            controlledSaveResult.BackupPath,
            controlledSaveResult.LastGoodPath,
            sourceEvidence.EvidenceId,
            controlledSaveResult.ProposedEvidenceId,
            controlledSaveResult.EvidenceId,
            rollbackRehearsal.EvidenceId,
            true,
            true,
            true,
            true,
            true,
            originalBytes.Length,
            proposedBytes.Length,
            controlledSaveResult,
            rollbackRehearsal,
            string.Empty);
    }

    /// <summary>
    /// Returns a stop result for checks made before anything is written. It copies whatever the
    /// request already has, using empty strings and zero where the source evidence is absent. It
    /// also reports the raw test root path as given, not the normalized one.
    /// </summary>
    private static DREditTestOnlyRehearsalEvidence CreateStoppedForRequest(
        string message,
        DREditTestOnlyRehearsalRequest request,
        string stopReason)
    {
        return CreateEvidence(
            false,
            message,
            request.SourceEvidence?.SourcePath ?? string.Empty,
            request.TestOnlyRootPath,
            string.Empty,
            string.Empty,
            string.Empty,
            request.SourceEvidence?.EvidenceId ?? string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            false,
            false,
            false,
            false,
            false,
            request.SourceEvidence?.SourceBytes.Count ?? 0,
            request.ProposedBytes.Count,
            null,
            null,
            stopReason);
    }

    /// <summary>
    /// Each call site passes the five progress flags cumulatively: copied, under root, save passed,
    /// rollback passed, real source unchanged. A reader of the record can therefore tell which step
    /// stopped the run.
    /// </summary>
    private static DREditTestOnlyRehearsalEvidence CreateEvidence(
        bool isSuccess,
        string message,
        string sourcePath,
        string testOnlyRootPath,
        string testOnlyDestinationPath,
        string backupPath,
        string lastGoodPath,
        string originalEvidenceId,
        string proposedEvidenceId,
        string controlledSaveEvidenceId,
        string rollbackRehearsalEvidenceId,
        bool sourceCopiedToTestDestination,
        bool destinationIsUnderTestRoot,
        bool controlledSavePassed,
        bool rollbackRehearsalPassed,
        bool realSourceUnchanged,
        long originalByteCount,
        long proposedByteCount,
        DREditControlledSaveResult? controlledSaveResult,
        DREditRollbackRehearsalEvidence? rollbackRehearsal,
        string stopReason)
    {
        // The message, the save result object and the rollback object are not hashed. Two results
        // that differ only in those get the same id, while any change to a path, id, flag, count
        // or stop reason gives a different id. The two false literals appear at the same positions
        // as in the record built below.
        var evidenceId = CreateEvidenceId(
            isSuccess ? "success" : "failure",
            stopReason,
            sourcePath,
            testOnlyRootPath,
            testOnlyDestinationPath,
            backupPath,
            lastGoodPath,
            originalEvidenceId,
            proposedEvidenceId,
            controlledSaveEvidenceId,
            rollbackRehearsalEvidenceId,
            sourceCopiedToTestDestination,
            destinationIsUnderTestRoot,
            controlledSavePassed,
            rollbackRehearsalPassed,
            realSourceUnchanged,
            false,
            false,
            originalByteCount,
            proposedByteCount);

        return new DREditTestOnlyRehearsalEvidence(
            isSuccess,
            message,
            sourcePath,
            testOnlyRootPath,
            testOnlyDestinationPath,
            backupPath,
            lastGoodPath,
            originalEvidenceId,
            proposedEvidenceId,
            controlledSaveEvidenceId,
            rollbackRehearsalEvidenceId,
            sourceCopiedToTestDestination,
            destinationIsUnderTestRoot,
            controlledSavePassed,
            rollbackRehearsalPassed,
            realSourceUnchanged,
            false,
            false,
            originalByteCount,
            proposedByteCount,
            controlledSaveResult,
            rollbackRehearsal,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// For example, C:\Temp becomes C:\Temp\. Malformed or unsupported paths become a false return
    /// with a message instead of an exception, and the caller turns that into a stop result.
    /// </summary>
    private static bool TryNormalizeDirectory(string path, out string normalizedPath, out string message)
    {
        try
        {
            normalizedPath = EnsureTrailingDirectorySeparator(Path.GetFullPath(path));
            message = string.Empty;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            normalizedPath = string.Empty;
            message = "DREdit test-only rehearsal could not normalize a directory path: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// The directory gets a trailing separator but the path does not. Passing the directory itself
    /// without one, such as C:\Temp\run against C:\Temp\run\, therefore returns false. Resolution
    /// errors also return false.
    /// </summary>
    private static bool IsUnderDirectory(string path, string directory)
    {
        try
        {
            var fullPath = Path.GetFullPath(path);
            var normalizedDirectory = EnsureTrailingDirectorySeparator(Path.GetFullPath(directory));
            return fullPath.StartsWith(normalizedDirectory, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Either separator character counts as already present. An empty path is returned as is rather
    /// than turned into a lone separator.
    /// </summary>
    private static string EnsureTrailingDirectorySeparator(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        var last = path[^1];
        return last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar
            ? path
            : path + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Blank input or a path that cannot be resolved counts as not equal. The caller then goes on
    /// to write, so only a positively matched full path blocks the run.
    /// </summary>
    private static bool PathsEqual(string first, string second)
    {
        if (string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(second))
        {
            return false;
        }

        try
        {
            return string.Equals(
                Path.GetFullPath(first),
                Path.GetFullPath(second),
                StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// The return value says whether the check could be made at all, and the out flag says whether
    /// the bytes match. A blank source path or a file that no longer exists returns true and counts
    /// as unchanged.
    /// </summary>
    private static bool TryVerifyRealSourceUnchanged(
        string sourcePath,
        byte[] originalBytes,
        out bool realSourceUnchanged,
        out string message)
    {
        realSourceUnchanged = true;
        message = string.Empty;

        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
        {
            return true;
        }

        try
        {
            var currentBytes = File.ReadAllBytes(sourcePath);
            realSourceUnchanged = currentBytes.AsSpan().SequenceEqual(originalBytes);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The flag is set false so that a failed read is never reported as an unchanged
            // source.
            realSourceUnchanged = false;
            message = "DREdit test-only rehearsal could not verify the real source file: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Path.GetFileName returns an empty string for a path ending in a separator. That case and a
    /// blank source path both fall back to the fixed sample name before sanitizing.
    /// </summary>
    private static string GetSafeSampleFileName(string sourcePath)
    {
        var fileName = string.IsNullOrWhiteSpace(sourcePath) ? string.Empty : Path.GetFileName(sourcePath);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            fileName = "DR_Sample_testonly.dat";
        }

        return SanitizeFileName(fileName);
    }

    /// <summary>
    /// Each character that is invalid in file names on the current platform becomes an underscore,
    /// so the length is kept. For example, a/b becomes a_b, since '/' is invalid on both Windows
    /// and Unix.
    /// </summary>
    private static string SanitizeFileName(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "unknown";
        }

        var builder = new StringBuilder(value.Length);
        var invalid = Path.GetInvalidFileNameChars();
        foreach (var ch in value)
        {
            builder.Append(invalid.Contains(ch) ? '_' : ch);
        }

        return builder.Length == 0 ? "unknown" : builder.ToString();
    }

    /// <summary>
    /// Each part is formatted with invariant culture and joined with '|': booleans become True or
    /// False, and null becomes empty. The text is UTF-8 encoded and hashed with SHA-256. Only the
    /// first 8 hash bytes are kept, as 16 lowercase hex digits after the prefix, so the same inputs
    /// always give the same id.
    /// </summary>
    private static string CreateEvidenceId(params object[] parts)
    {
        var raw = string.Join("|", parts.Select(part => Convert.ToString(part, CultureInfo.InvariantCulture) ?? string.Empty));
        var bytes = Encoding.UTF8.GetBytes(raw);
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(bytes);
        var builder = new StringBuilder("dredit-test-only-rehearsal-", 44);
        for (var i = 0; i < 8; i++)
        {
            builder.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }
}
