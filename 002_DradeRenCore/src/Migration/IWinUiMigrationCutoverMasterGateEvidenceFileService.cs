namespace DradeRen.Core.Migration;

/// <summary>
/// Stores a cutover master gate as evidence files.
/// </summary>
public interface IWinUiMigrationCutoverMasterGateEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    WinUiMigrationCutoverMasterGateEvidenceFileResult Save(
        WinUiMigrationCutoverMasterGate masterGate,
        string directoryPath,
        bool overwrite = false);
    WinUiMigrationCutoverMasterGateEvidenceFileResult Load(string directoryPath);
}
