namespace DradeRen.Core.Diagnostics;

/// <summary>
/// An action log rendered as text, with the file name suggested for saving it. Null strings become
/// empty.
/// </summary>
public sealed class ActionLogExportResult
{
    public ActionLogExportResult(
        bool isSuccess,
        ActionLogExportFormat format,
        int entryCount,
        string fileName,
        string content,
        string message)
    {
        IsSuccess = isSuccess;
        Format = format;
        EntryCount = entryCount;
        FileName = fileName ?? string.Empty;
        Content = content ?? string.Empty;
        Message = message ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public ActionLogExportFormat Format { get; }

    public int EntryCount { get; }

    public string FileName { get; }

    public string Content { get; }

    public string Message { get; }
}
