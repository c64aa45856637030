namespace DradeRen.Core.Migration;

/// <summary>
/// Stores a field evidence collection plan as evidence files.
/// </summary>
public interface IWinUiMigrationFieldEvidenceCollectionPlanFileService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    WinUiMigrationFieldEvidenceCollectionPlanFileResult Save(
        WinUiMigrationFieldEvidenceCollectionPlan plan,
        string directoryPath,
        bool overwrite = false);
    WinUiMigrationFieldEvidenceCollectionPlanFileResult Load(string directoryPath);
}
