/*
 * Immutable outcome of writing an action log export to a file. Null strings become empty. The byte
 * count and the directory-created flag default to zero and false, so a failed export can leave
 * them out.
 */
namespace DradeRen.Core.Diagnostics;

public sealed class ActionLogExportFileResult
{
    public ActionLogExportFileResult(
        bool isSuccess,
        string filePath,
        string directoryPath,
        string fileName,
        string message,
        string stopReason,
        long bytesWritten = 0,
        bool createdDirectory = false)
    {
        IsSuccess = isSuccess;
        FilePath = filePath ?? string.Empty;
        DirectoryPath = directoryPath ?? string.Empty;
        FileName = fileName ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        // The value is stored as given; this type does not check it against the actual file size.
        BytesWritten = bytesWritten;
        CreatedDirectory = createdDirectory;
    }

    public bool IsSuccess { get; }

    public string FilePath { get; }

    public string DirectoryPath { get; }

    public string FileName { get; }

    public string Message { get; }

    public string StopReason { get; }

    public long BytesWritten { get; }

    public bool CreatedDirectory { get; }
}
