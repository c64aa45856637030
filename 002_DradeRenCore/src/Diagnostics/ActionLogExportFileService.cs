using System.Text;

namespace DradeRen.Core.Diagnostics;

public sealed class ActionLogExportFileService : IActionLogExportFileService
{
    /// <summary>
    /// The current user's LocalApplicationData folder with "DradeRen" and "ActionLogExports"
    /// appended.
    /// </summary>
    public string GetDefaultExportDirectory()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DradeRen",
            "ActionLogExports");
    }

    /// <summary>
    /// Writes the export content as UTF-8 to the folder under the export's suggested file name,
    /// creating the folder when needed. Only a successful export with content can be saved, and an
    /// existing file is replaced only when overwriteExisting is true.
    /// </summary>
    public ActionLogExportFileResult Save(
        ActionLogExportResult exportResult,
        string directoryPath,
        bool overwriteExisting = false)
    {
        if (exportResult is null
            || !exportResult.IsSuccess
            || string.IsNullOrWhiteSpace(exportResult.Content)
            || string.IsNullOrWhiteSpace(exportResult.FileName))
        {
            return Failure(directoryPath, string.Empty, string.Empty, "No action log export content is available to save.", "action-log-export-missing");
        }

        // Only the name part is used, so a suggested name cannot point outside the chosen folder.
        string fileName = Path.GetFileName(exportResult.FileName);
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(directoryPath, string.Empty, fileName, "An export folder is required.", "action-log-export-directory-missing");
        }

        string fullDirectoryPath = directoryPath;
        string filePath = string.Empty;
        try
        {
            fullDirectoryPath = Path.GetFullPath(directoryPath);
            filePath = Path.Combine(fullDirectoryPath, fileName);
            // Recorded before CreateDirectory, which does nothing for an existing folder, so the
            // flag is true only when this call made the folder.
            bool createdDirectory = !Directory.Exists(fullDirectoryPath);
            Directory.CreateDirectory(fullDirectoryPath);
            if (!overwriteExisting && File.Exists(filePath))
            {
                return Failure(fullDirectoryPath, filePath, fileName, "The export file already exists.", "action-log-export-file-exists", createdDirectory);
            }

            File.WriteAllText(filePath, exportResult.Content, Encoding.UTF8);
            return new ActionLogExportFileResult(
                true,
                filePath,
                fullDirectoryPath,
                fileName,
                "Action log export saved to " + filePath + ".",
                string.Empty,
                new FileInfo(filePath).Length,
                createdDirectory);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return Failure(fullDirectoryPath, filePath, fileName, "Action log export save failed: " + ex.Message, "action-log-export-save-failed");
        }
    }

    private static ActionLogExportFileResult Failure(
        string directoryPath,
        string filePath,
        string fileName,
        string message,
        string stopReason,
        bool createdDirectory = false)
    {
        return new ActionLogExportFileResult(false, filePath, directoryPath, fileName, message, stopReason, createdDirectory: createdDirectory);
    }
}
