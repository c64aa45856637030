/*
 * Runs a guarded save of edited sample bytes back to disk. Save builds a preview through the
 * preview service, then applies stop checks in a fixed order: request, evidence, preview,
 * .lastgood source, changes, confirmation phrase and dry run. When every check passes and a write
 * is requested, ExecuteWrite backs up the current file, writes the proposed bytes to a sibling
 * temp file, swaps it into place, refreshes a .lastgood copy, and rereads the file to verify it.
 * Every outcome, stopped or written, goes through CreateResult, which stamps it with a short
 * hash-derived evidence id.
 */
using System.Globalization;
using System.Text;
using System.Security.Cryptography;

namespace DradeRen.Core.DREdit;

/// <summary>
/// Input to DREditControlledSaveService.Save; all values are fixed at construction.
/// </summary>
public sealed class DREditControlledSaveRequest
{
    public DREditControlledSaveRequest(
        DREditSampleEvidence evidence,
        IReadOnlyList<byte> proposedBytes,
        string manualConfirmation,
        bool executeWrite,
        DateTimeOffset? timestamp = null,
        string destinationPath = "")
    {
        Evidence = evidence;
        // LINQ ToArray copies the caller's bytes, so later edits to the source list do not change
        // what gets saved; a null list stays null, and ExecuteWrite then writes the evidence's own
        // source bytes.
        ProposedBytes = proposedBytes?.ToArray();
        ManualConfirmation = manualConfirmation ?? string.Empty;
        ExecuteWrite = executeWrite;
        // With no timestamp given, the local current time is used; it is only passed on to the
        // preview builder.
        Timestamp = timestamp ?? DateTimeOffset.Now;
        DestinationPath = destinationPath ?? string.Empty;
    }

    public DREditSampleEvidence Evidence { get; }

    public IReadOnlyList<byte>? ProposedBytes { get; }

    public string ManualConfirmation { get; }

    public bool ExecuteWrite { get; }

    public DateTimeOffset Timestamp { get; }

    public string DestinationPath { get; }
}

/// <summary>
/// Outcome of a save attempt: string members are never null, and byte counts are clamped so they
/// are never negative.
/// </summary>
public sealed class DREditControlledSaveResult
{
    public DREditControlledSaveResult(
        bool isSuccess,
        string message,
        DREditSavePreview? preview,
        string destinationPath,
        string backupPath,
        string lastGoodPath,
        string tempPath,
        string originalEvidenceId,
        string proposedEvidenceId,
        string writtenEvidenceId,
        bool backupCreated,
        bool destinationWritten,
        bool lastGoodUpdated,
        long bytesWritten,
        long backupBytesWritten,
        string evidenceId,
        string stopReason)
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        Preview = preview;
        DestinationPath = destinationPath ?? string.Empty;
        BackupPath = backupPath ?? string.Empty;
        LastGoodPath = lastGoodPath ?? string.Empty;
        TempPath = tempPath ?? string.Empty;
        OriginalEvidenceId = originalEvidenceId ?? string.Empty;
        ProposedEvidenceId = proposedEvidenceId ?? string.Empty;
        WrittenEvidenceId = writtenEvidenceId ?? string.Empty;
        BackupCreated = backupCreated;
        DestinationWritten = destinationWritten;
        LastGoodUpdated = lastGoodUpdated;
        BytesWritten = Math.Max(0, bytesWritten);
        BackupBytesWritten = Math.Max(0, backupBytesWritten);
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public DREditSavePreview? Preview { get; }

    public string DestinationPath { get; }

    public string BackupPath { get; }

    public string LastGoodPath { get; }

    public string TempPath { get; }

    public string OriginalEvidenceId { get; }

    public string ProposedEvidenceId { get; }

    public string WrittenEvidenceId { get; }

    public bool BackupCreated { get; }

    public bool DestinationWritten { get; }

    public bool LastGoodUpdated { get; }

    public long BytesWritten { get; }

    public long BackupBytesWritten { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

/// <summary>
/// Stateless apart from the two injected services, so a single instance can serve repeated Save
/// calls.
/// </summary>
public sealed class DREditControlledSaveService : IDREditControlledSaveService
{
    /// <summary>
    /// Appended to the destination path to name the rolling good copy, e.g. "data.bin" becomes
    /// "data.bin.lastgood".
    /// </summary>
    private const string LastGoodSuffix = ".lastgood";

    private readonly IDREditSampleEvidenceService sampleEvidenceService;
    private readonly IDREditSavePreviewService savePreviewService;

    public DREditControlledSaveService()
        : this(new DREditSampleEvidenceService())
    {
    }

    /// <summary>
    /// Shares the one evidence service with the preview service it creates, so both read evidence
    /// the same way.
    /// </summary>
    public DREditControlledSaveService(IDREditSampleEvidenceService sampleEvidenceService)
        : this(sampleEvidenceService, new DREditSavePreviewService(sampleEvidenceService))
    {
    }

    public DREditControlledSaveService(
        IDREditSampleEvidenceService sampleEvidenceService,
        IDREditSavePreviewService savePreviewService)
    {
        this.sampleEvidenceService = sampleEvidenceService
            ?? throw new ArgumentNullException(nameof(sampleEvidenceService));
        this.savePreviewService = savePreviewService
            ?? throw new ArgumentNullException(nameof(savePreviewService));
    }

    /// <summary>
    /// Each failed check returns a stopped result with IsSuccess false and a distinct stop reason,
    /// so callers can branch on StopReason instead of parsing Message.
    /// </summary>
    public DREditControlledSaveResult Save(DREditControlledSaveRequest request)
    {
        // This is the only path that never calls the preview service, so its result carries no
        // preview and only empty paths.
        if (request is null)
        {
            return CreateResult(
                false,
                "DREdit controlled save request is required.",
                preview: null,
                destinationPath: string.Empty,
                backupPath: string.Empty,
                lastGoodPath: string.Empty,
                tempPath: string.Empty,
                originalEvidenceId: string.Empty,
                proposedEvidenceId: string.Empty,
                writtenEvidenceId: string.Empty,
                backupCreated: false,
                destinationWritten: false,
                lastGoodUpdated: false,
                bytesWritten: 0,
                backupBytesWritten: 0,
                "dredit-controlled-save-request-missing");
        }

        var evidence = request.Evidence;
        // The preview is built before the evidence null check, so even the missing-evidence result
        // carries the preview's paths; BuildPreview therefore receives the evidence as given, null
        // included.
        var preview = savePreviewService.BuildPreview(evidence, request.ProposedBytes, request.Timestamp, request.DestinationPath);
        var destinationPath = preview.DestinationPath;
        var backupPath = preview.BackupPath;
        // A blank destination yields an empty .lastgood path rather than a bare ".lastgood".
        var lastGoodPath = string.IsNullOrWhiteSpace(destinationPath) ? string.Empty : destinationPath + LastGoodSuffix;

        if (evidence is null)
        {
            return CreateStoppedResult(
                "DREdit sample evidence is required before a controlled save can run.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-evidence-missing");
        }

        if (!preview.IsSuccess)
        {
            // The preview's own message and stop reason are passed through, with a generic reason
            // only when the preview gave none.
            return CreateStoppedResult(
                preview.Message,
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                string.IsNullOrWhiteSpace(preview.StopReason)
                    ? "dredit-controlled-save-preview-unavailable"
                    : preview.StopReason);
        }

        if (evidence.UsedLastGood)
        {
            return CreateStoppedResult(
                "DREdit controlled save is blocked because the source evidence came from a read-only .lastgood fallback.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-lastgood-source-readonly");
        }

        if (!preview.HasChanges)
        {
            return CreateStoppedResult(
                "DREdit controlled save stopped because no binary changes were detected.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-no-changes");
        }

        // Ordinal comparison, so the phrase must match exactly in case and spacing; "save dredit
        // sample" is rejected.
        if (!string.Equals(request.ManualConfirmation, "SAVE DREDIT SAMPLE", StringComparison.Ordinal))
        {
            return CreateStoppedResult(
                "DREdit controlled save requires the exact manual confirmation phrase before it can continue.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-confirmation-mismatch");
        }

        // Passing every check without ExecuteWrite is a dry run: it still reports IsSuccess false,
        // with its own stop reason.
        if (!request.ExecuteWrite)
        {
            return CreateStoppedResult(
                "DREdit controlled save dry-run completed. No files were written.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-dry-run");
        }

        return ExecuteWrite(request, evidence, preview, destinationPath, backupPath, lastGoodPath);
    }

    /// <summary>
    /// Re-checks the file system, refuses to write if the file changed since the evidence was
    /// taken, then runs backup, temp write, replace, .lastgood refresh and verification in that
    /// order.
    /// </summary>
    private DREditControlledSaveResult ExecuteWrite(
        DREditControlledSaveRequest request,
        DREditSampleEvidence evidence,
        DREditSavePreview preview,
        string destinationPath,
        string backupPath,
        string lastGoodPath)
    {
        if (string.IsNullOrWhiteSpace(destinationPath))
        {
            return CreateStoppedResult(
                "DREdit controlled save needs a destination path.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-destination-missing");
        }

        if (!File.Exists(destinationPath))
        {
            return CreateStoppedResult(
                $"DREdit controlled save destination was not found: {destinationPath}",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-destination-not-found");
        }

        if (string.IsNullOrWhiteSpace(backupPath))
        {
            return CreateStoppedResult(
                "DREdit controlled save needs a backup path before it can write.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-backup-missing");
        }

        // An existing backup is never overwritten; the copy below also uses overwrite false, so a
        // backup that appears after this check raises IOException and lands in the catch block.
        if (File.Exists(backupPath))
        {
            return CreateStoppedResult(
                $"DREdit controlled save backup already exists: {backupPath}",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-backup-exists");
        }

        // With no proposed bytes in the request, the evidence's source bytes are written back
        // unchanged.
        var proposedBytes = request.ProposedBytes?.ToArray() ?? evidence.SourceBytes.ToArray();
        byte[] currentBytes;
        try
        {
            currentBytes = File.ReadAllBytes(destinationPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return CreateStoppedResult(
                $"DREdit controlled save could not read the current destination file: {ex.Message}",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-current-read-failed");
        }

        // Compares the bytes now on disk with the bytes the evidence was built from; any
        // difference means the file changed after the preview, and the method stops before
        // touching any file.
        if (!currentBytes.SequenceEqual(evidence.SourceBytes))
        {
            return CreateStoppedResult(
                "DREdit controlled save stopped because the source file changed after the preview was created.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                "dredit-controlled-save-source-changed");
        }

        // The temp file sits next to the destination under a fresh GUID name, e.g.
        // "data.bin.3f2a…c9.tmp", so separate attempts never share a temp file.
        var tempPath = BuildTempPath(destinationPath);
        // These flags record how far the write sequence got, so a failure result reports exactly
        // which steps already happened.
        var backupCreated = false;
        var destinationWritten = false;
        var lastGoodUpdated = false;

        try
        {
            var destinationDirectory = Path.GetDirectoryName(destinationPath);
            if (!string.IsNullOrWhiteSpace(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            // The backup is taken before anything is written, so the old contents survive even if
            // a later step fails.
            File.Copy(destinationPath, backupPath, overwrite: false);
            backupCreated = true;

            // CreateNew fails if the temp name already exists, and FileShare.None keeps other
            // handles out while the bytes are written.
            using (var stream = new FileStream(
                tempPath,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None))
            {
                stream.Write(proposedBytes, 0, proposedBytes.Length);
                try
                {
                    // Flush(true) also asks the OS to push the data to the device; if that raises
                    // IOException, a plain buffer flush is done instead.
                    stream.Flush(true);
                }
                catch (IOException)
                {
                    stream.Flush();
                }
            }

            // File.Replace moves the temp file over the destination, so the temp file no longer
            // exists after this line succeeds.
            File.Replace(tempPath, destinationPath, destinationBackupFileName: null, ignoreMetadataErrors: true);
            destinationWritten = true;

            // .lastgood is refreshed from the destination just written and is always overwritten.
            File.Copy(destinationPath, lastGoodPath, overwrite: true);
            lastGoodUpdated = true;

            // Rereads the file from disk and rebuilds its evidence, so verification checks what
            // the file now holds, not the in-memory buffer.
            var writtenBytes = File.ReadAllBytes(destinationPath);
            var writtenEvidence = sampleEvidenceService.BuildEvidenceFromBytes(
                writtenBytes,
                destinationPath,
                usedLastGood: false);

            if (!writtenEvidence.IsSuccess || !writtenBytes.AsSpan().SequenceEqual(proposedBytes))
            {
                // The flags still show the write and the .lastgood refresh as done; only
                // verification failed.
                return CreateResult(
                    false,
                    "DREdit controlled save wrote the destination file, but verification failed.",
                    preview,
                    destinationPath,
                    backupPath,
                    lastGoodPath,
                    tempPath,
                    preview.OriginalEvidenceId,
                    preview.ProposedEvidenceId,
                    writtenEvidence.EvidenceId,
                    backupCreated,
                    destinationWritten,
                    lastGoodUpdated,
                    writtenBytes.Length,
                    currentBytes.Length,
                    "dredit-controlled-save-verify-failed");
            }

            return CreateResult(
                true,
                "DREdit controlled save completed with backup, destination write, lastgood refresh, and verification.",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                tempPath,
                preview.OriginalEvidenceId,
                preview.ProposedEvidenceId,
                writtenEvidence.EvidenceId,
                backupCreated,
                destinationWritten,
                lastGoodUpdated,
                writtenBytes.Length,
                currentBytes.Length,
                string.Empty);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only the temp file is removed; any backup, destination or .lastgood write that
            // already happened stays on disk and is reported through the flags.
            TryDeleteFile(tempPath);
            return CreateResult(
                false,
                $"DREdit controlled save failed while writing files: {ex.Message}",
                preview,
                destinationPath,
                backupPath,
                lastGoodPath,
                tempPath,
                preview.OriginalEvidenceId,
                preview.ProposedEvidenceId,
                writtenEvidenceId: string.Empty,
                backupCreated,
                destinationWritten,
                lastGoodUpdated,
                destinationWritten ? proposedBytes.Length : 0,
                backupCreated ? currentBytes.Length : 0,
                "dredit-controlled-save-write-failed");
        }
    }

    /// <summary>
    /// Shared shape for every early stop: no temp path, no written evidence, all flags false and
    /// zero byte counts, with evidence ids taken from the preview when there is one.
    /// </summary>
    private static DREditControlledSaveResult CreateStoppedResult(
        string message,
        DREditSavePreview? preview,
        string destinationPath,
        string backupPath,
        string lastGoodPath,
        string stopReason) =>
        CreateResult(
            false,
            message,
            preview,
            destinationPath,
            backupPath,
            lastGoodPath,
            tempPath: string.Empty,
            originalEvidenceId: preview?.OriginalEvidenceId ?? string.Empty,
            proposedEvidenceId: preview?.ProposedEvidenceId ?? string.Empty,
            writtenEvidenceId: string.Empty,
            backupCreated: false,
            destinationWritten: false,
            lastGoodUpdated: false,
            bytesWritten: 0,
            backupBytesWritten: 0,
            stopReason);

    /// <summary>
    /// Computes the evidence id from the same values the result carries, so one function defines
    /// the id for every outcome.
    /// </summary>
    private static DREditControlledSaveResult CreateResult(
        bool isSuccess,
        string message,
        DREditSavePreview? preview,
        string destinationPath,
        string backupPath,
        string lastGoodPath,
        string tempPath,
        string originalEvidenceId,
        string proposedEvidenceId,
        string writtenEvidenceId,
        bool backupCreated,
        bool destinationWritten,
        bool lastGoodUpdated,
        long bytesWritten,
        long backupBytesWritten,
        string stopReason)
    {
        var evidenceId = CreateEvidenceId(
            isSuccess,
            destinationPath,
            backupPath,
            lastGoodPath,
            originalEvidenceId,
            proposedEvidenceId,
            writtenEvidenceId,
            backupCreated,
            destinationWritten,
            lastGoodUpdated,
            bytesWritten,
            backupBytesWritten,
            stopReason);

        return new DREditControlledSaveResult(
            isSuccess,
            message,
            preview,
            destinationPath,
            backupPath,
            lastGoodPath,
            tempPath,
            originalEvidenceId,
            proposedEvidenceId,
            writtenEvidenceId,
            backupCreated,
            destinationWritten,
            lastGoodUpdated,
            bytesWritten,
            backupBytesWritten,
            evidenceId,
            stopReason);
    }

    private static string BuildTempPath(string destinationPath) =>
        destinationPath + "." + Guid.NewGuid().ToString("N") + ".tmp";

    /// <summary>
    /// Best-effort cleanup: IO and access errors are swallowed so they cannot replace the error
    /// being reported.
    /// </summary>
    private static void TryDeleteFile(string filePath)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// The id is deterministic: equal field values always give the same id. Message, preview and
    /// temp path are not part of the fingerprint, so results that differ only in those share an id.
    /// </summary>
    private static string CreateEvidenceId(
        bool isSuccess,
        string destinationPath,
        string backupPath,
        string lastGoodPath,
        string originalEvidenceId,
        string proposedEvidenceId,
        string writtenEvidenceId,
        bool backupCreated,
        bool destinationWritten,
        bool lastGoodUpdated,
        long bytesWritten,
        long backupBytesWritten,
        string stopReason)
    {
        // Fields are joined with "|" in a fixed order; booleans become words and numbers use
        // invariant formatting, so the id does not depend on culture.
        var fingerprint = string.Join(
            "|",
            isSuccess ? "success" : "failure",
            destinationPath ?? string.Empty,
            backupPath ?? string.Empty,
            lastGoodPath ?? string.Empty,
            originalEvidenceId ?? string.Empty,
            proposedEvidenceId ?? string.Empty,
            writtenEvidenceId ?? string.Empty,
            backupCreated ? "backup" : "no-backup",
            destinationWritten ? "written" : "not-written",
            lastGoodUpdated ? "lastgood" : "no-lastgood",
            bytesWritten.ToString(CultureInfo.InvariantCulture),
            backupBytesWritten.ToString(CultureInfo.InvariantCulture),
            stopReason ?? string.Empty);

        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(fingerprint));
        var builder = new StringBuilder();
        // Only the first 8 of SHA-256's 32 bytes are used, giving 16 hex characters, e.g.
        // "dredit-controlled-save-" followed by 16 lowercase hex digits.
        for (var i = 0; i < 8 && i < hash.Length; i++)
        {
            builder.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return $"dredit-controlled-save-{builder}";
    }
}
