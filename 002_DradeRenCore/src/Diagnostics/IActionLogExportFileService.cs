namespace DradeRen.Core.Diagnostics;

/// <summary>
/// Saves an action log export as a file under its suggested name.
/// </summary>
public interface IActionLogExportFileService
{
    string GetDefaultExportDirectory();

    ActionLogExportFileResult Save(
        ActionLogExportResult exportResult,
        string directoryPath,
        bool overwriteExisting = false);
}
