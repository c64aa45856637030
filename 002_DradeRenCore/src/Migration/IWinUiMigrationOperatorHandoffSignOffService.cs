/*
 * Declares evaluation, saving and loading of an operator handoff sign-off result, plus a lookup of
 * the default evidence directory.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationOperatorHandoffSignOffService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    WinUiMigrationOperatorHandoffSignOffResult Evaluate(WinUiMigrationOperatorHandoffSignOffRequest request);
    /// <summary>
    /// Save receives the request itself, and overwrite defaults to false.
    /// </summary>
    WinUiMigrationOperatorHandoffSignOffResult Save(WinUiMigrationOperatorHandoffSignOffRequest request, string directoryPath, bool overwrite = false);
    WinUiMigrationOperatorHandoffSignOffResult Load(string directoryPath);
}
