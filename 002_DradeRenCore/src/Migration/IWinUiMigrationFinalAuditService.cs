/*
 * Declares evaluation, saving and loading of a final audit result, plus a default evidence
 * directory lookup whose local app data path is optional.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationFinalAuditService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    WinUiMigrationFinalAuditResult Evaluate(WinUiMigrationFinalAuditRequest request);
    /// <summary>
    /// Save takes the request rather than a result, and overwrite defaults to false.
    /// </summary>
    WinUiMigrationFinalAuditResult Save(WinUiMigrationFinalAuditRequest request, string directoryPath, bool overwrite = false);
    WinUiMigrationFinalAuditResult Load(string directoryPath);
}
