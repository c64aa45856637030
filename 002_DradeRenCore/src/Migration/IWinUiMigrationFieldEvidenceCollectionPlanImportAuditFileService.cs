/*
 * Declares a contract to save a field evidence plan import result into a directory, load it back,
 * and find a default evidence directory.
 */
namespace DradeRen.Core.Migration;

public interface IWinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    /// <summary>
    /// The overwrite flag is false unless the caller passes true.
    /// </summary>
    WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult Save(
        WinUiMigrationFieldEvidenceCollectionPlanImportResult importResult,
        string directoryPath,
        bool overwrite = false);
    WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult Load(string directoryPath);
}
