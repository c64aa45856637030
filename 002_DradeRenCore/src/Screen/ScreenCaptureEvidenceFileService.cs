/*
 * Writes the image bytes of a successful screen capture result to a file and reports the outcome
 * as a ScreenCaptureEvidenceFileResult. Save checks the evidence, its image and the target
 * directory before touching the disk. It then builds a file name from the evidence id and image
 * extension, creates the directory if needed and writes the bytes. Finally it reads the file
 * length back to confirm that every byte was written. GetDefaultEvidenceDirectory supplies a
 * directory path when the caller has none. Failures come back as results with a stop-reason code,
 * and only a few I/O-related exception types are caught and turned into results.
 */
namespace DradeRen.Core.Screen;

/// <summary>
/// Describes the result of saving one captured screen evidence image.
/// This is file output only; actionability is still decided by gates.
/// </summary>
public sealed class ScreenCaptureEvidenceFileResult
{
    /// <summary>
    /// Null strings become empty, so every string property can be read without null checks.
    /// BytesWritten stays 0 unless a write took place.
    /// </summary>
    public ScreenCaptureEvidenceFileResult(
        bool isSuccess,
        string filePath,
        string directoryPath,
        string fileName,
        string message,
        string stopReason,
        string evidenceId = "",
        string contentType = "",
        long bytesWritten = 0,
        bool createdDirectory = false)
    {
        IsSuccess = isSuccess;
        FilePath = filePath ?? string.Empty;
        DirectoryPath = directoryPath ?? string.Empty;
        FileName = fileName ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        ContentType = contentType ?? string.Empty;
        BytesWritten = bytesWritten;
        CreatedDirectory = createdDirectory;
    }

    public bool IsSuccess { get; }

    public string FilePath { get; }

    public string DirectoryPath { get; }

    public string FileName { get; }

    public string Message { get; }

    public string StopReason { get; }

    public string EvidenceId { get; }

    public string ContentType { get; }

    /// <summary>
    /// This is the file length read back from disk after writing, not the length of the input
    /// array.
    /// </summary>
    public long BytesWritten { get; }

    /// <summary>
    /// True when the target directory did not exist before Save created it.
    /// </summary>
    public bool CreatedDirectory { get; }
}

/// <summary>
/// Saves captured screen evidence image bytes without deciding click actionability.
/// </summary>
public sealed class ScreenCaptureEvidenceFileService : IScreenCaptureEvidenceFileService
{
    private const string DefaultAppFolderName = "DradeRen";
    private const string DefaultEvidenceFolderName = "ScreenEvidence";
    /// <summary>
    /// The fallback order is the given base, then LocalApplicationData, then the temp path. The
    /// result always ends in DradeRen\ScreenEvidence.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? baseDirectory = null)
    {
        // A whitespace-only base counts as missing, and a non-blank base is trimmed, so "
        // evidence  " becomes "evidence".
        string safeBaseDirectory = string.Empty;
        if (!string.IsNullOrWhiteSpace(baseDirectory))
        {
            safeBaseDirectory = baseDirectory.Trim();
        }

        if (string.IsNullOrWhiteSpace(safeBaseDirectory))
        {
            safeBaseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        if (string.IsNullOrWhiteSpace(safeBaseDirectory))
        {
            safeBaseDirectory = Path.GetTempPath();
        }

        // The directory is only computed here, not created; Save creates it when writing.
        return Path.Combine(safeBaseDirectory, DefaultAppFolderName, DefaultEvidenceFolderName);
    }

    /// <summary>
    /// Checks run in order: evidence present, capture succeeded, image present, directory given,
    /// file name usable. The first failure is returned with its stop reason and no file path. When
    /// overwrite is false, an existing file is left untouched and reported as a failure.
    /// </summary>
    public ScreenCaptureEvidenceFileResult Save(ScreenCaptureResult evidence, string directoryPath, bool overwrite = true)
    {
        if (evidence is null)
        {
            return Failure("screen-evidence-result-missing", "No screen evidence result was available.");
        }

        // A failed capture passes its own message through, so the reason the capture stopped stays
        // visible.
        if (!evidence.IsSuccess)
        {
            return Failure(
                "screen-evidence-capture-unavailable",
                evidence.Message,
                evidence.EvidenceId,
                evidence.ImageContentType);
        }

        if (!evidence.HasImage)
        {
            return Failure(
                "screen-evidence-image-unavailable",
                "No image bytes were available for this screen evidence.",
                evidence.EvidenceId,
                evidence.ImageContentType);
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                "screen-evidence-directory-missing",
                "No screen evidence directory was provided.",
                evidence.EvidenceId,
                evidence.ImageContentType);
        }

        string fileName = BuildFileName(evidence);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return Failure(
                "screen-evidence-file-name-invalid",
                "The screen evidence file name was invalid.",
                evidence.EvidenceId,
                evidence.ImageContentType);
        }

        try
        {
            // Relative paths resolve against the current working directory. Exceptions from
            // malformed paths fall into the catch below and become a save failure.
            string fullDirectoryPath = Path.GetFullPath(directoryPath.Trim());
            // This is recorded before CreateDirectory, which does nothing when the directory
            // already exists, so the flag reports whether this call created it.
            bool createdDirectory = !Directory.Exists(fullDirectoryPath);
            Directory.CreateDirectory(fullDirectoryPath);

            string filePath = Path.Combine(fullDirectoryPath, fileName);
            // When overwrite is true, WriteAllBytes replaces any existing file with the same name.
            if (File.Exists(filePath) && !overwrite)
            {
                return new ScreenCaptureEvidenceFileResult(
                    isSuccess: false,
                    filePath: filePath,
                    directoryPath: fullDirectoryPath,
                    fileName: fileName,
                    message: "The screen evidence file already exists.",
                    stopReason: "screen-evidence-file-exists",
                    evidenceId: evidence.EvidenceId,
                    contentType: evidence.ImageContentType,
                    createdDirectory: createdDirectory);
            }

            File.WriteAllBytes(filePath, evidence.ImageBytes);
            // Reading the length back from disk confirms the write. On a mismatch the file is left
            // in place and the on-disk length is reported in BytesWritten.
            long fileLength = new FileInfo(filePath).Length;
            if (fileLength != evidence.ImageBytes.Length)
            {
                return new ScreenCaptureEvidenceFileResult(
                    isSuccess: false,
                    filePath: filePath,
                    directoryPath: fullDirectoryPath,
                    fileName: fileName,
                    message: "The screen evidence file length did not match the captured image bytes.",
                    stopReason: "screen-evidence-byte-count-mismatch",
                    evidenceId: evidence.EvidenceId,
                    contentType: evidence.ImageContentType,
                    bytesWritten: fileLength,
                    createdDirectory: createdDirectory);
            }

            return new ScreenCaptureEvidenceFileResult(
                isSuccess: true,
                filePath: filePath,
                directoryPath: fullDirectoryPath,
                fileName: fileName,
                message: $"Screen evidence saved to {filePath}.",
                stopReason: string.Empty,
                evidenceId: evidence.EvidenceId,
                contentType: evidence.ImageContentType,
                bytesWritten: fileLength,
                createdDirectory: createdDirectory);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
        {
            // Only I/O, access, argument and not-supported exceptions become results; any other
            // exception type propagates to the caller.
            return Failure("screen-evidence-save-failed", ex.Message, evidence.EvidenceId, evidence.ImageContentType);
        }
    }

    /// <summary>
    /// Builds a name of the form id.extension. For example, on Windows an id "a:b" with extension
    /// ".PNG" gives "a-b.png", because ':' is an invalid file name character there.
    /// </summary>
    private static string BuildFileName(ScreenCaptureResult evidence)
    {
        // A blank id falls back to a fresh timestamp name in the same format the capture service
        // uses, so the file still gets a name.
        string baseName = string.IsNullOrWhiteSpace(evidence.EvidenceId)
            ? $"screen-evidence-{DateTimeOffset.Now:yyyyMMddHHmmssfff}"
            : evidence.EvidenceId.Trim();
        string extension = NormalizeExtension(evidence.ImageFileExtension);

        // Each invalid file name character becomes a hyphen. This also removes directory
        // separators from the name, so the file stays inside the chosen directory.
        foreach (char invalidChar in Path.GetInvalidFileNameChars())
        {
            baseName = baseName.Replace(invalidChar, '-');
        }

        baseName = baseName.Trim();
        // If the name is still blank after replacement and trimming, an empty string is returned,
        // and Save reports it as an invalid file name.
        if (string.IsNullOrWhiteSpace(baseName))
        {
            return string.Empty;
        }

        return baseName + "." + extension;
    }

    /// <summary>
    /// Leading dots are removed, then only letters and digits are kept, lowercased. For example,
    /// ".JPG" gives "jpg" and " .p-n g" gives "png". Blank input, or input with no letters or
    /// digits, gives "bmp".
    /// </summary>
    private static string NormalizeExtension(string? extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return "bmp";
        }

        var builder = new List<char>();
        string value = extension.Trim().TrimStart('.');
        for (int index = 0; index < value.Length; index++)
        {
            char character = value[index];
            if (char.IsLetterOrDigit(character))
            {
                builder.Add(char.ToLowerInvariant(character));
            }
        }

        return builder.Count == 0 ? "bmp" : new string(builder.ToArray());
    }

    /// <summary>
    /// Used for failures that happen before a file path is known. A blank message is replaced by
    /// the stop reason, so Message is not left empty.
    /// </summary>
    private static ScreenCaptureEvidenceFileResult Failure(
        string stopReason,
        string message,
        string evidenceId = "",
        string contentType = "")
    {
        return new ScreenCaptureEvidenceFileResult(
            isSuccess: false,
            filePath: string.Empty,
            directoryPath: string.Empty,
            fileName: string.Empty,
            message: string.IsNullOrWhiteSpace(message) ? stopReason : message,
            stopReason: stopReason,
            evidenceId: evidenceId,
            contentType: contentType,
            bytesWritten: 0,
            createdDirectory: false);
    }
}
