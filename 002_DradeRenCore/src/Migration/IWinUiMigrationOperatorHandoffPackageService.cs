/*
 * Declares saving a handoff package from four source evidence directories into a target directory,
 * loading it back, and finding a default directory.
 */
namespace DradeRen.Core.Migration;

public interface IWinUiMigrationOperatorHandoffPackageService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    /// <summary>
    /// The four source directories come first and directoryPath comes last. Overwrite defaults to
    /// false.
    /// </summary>
    WinUiMigrationOperatorHandoffPackageResult Save(
        string fieldEvidencePlanDirectoryPath,
        string fieldAcceptancePackageDirectoryPath,
        string fieldEvidencePlanImportAuditDirectoryPath,
        string cutoverMasterGateEvidenceDirectoryPath,
        string directoryPath,
        bool overwrite = false);
    WinUiMigrationOperatorHandoffPackageResult Load(string directoryPath);
}
