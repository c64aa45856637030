/*
 * Declares storing a production cutover switch plan as evidence in a directory, reading it back,
 * and finding a default directory.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationProductionCutoverSwitchPlanEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    /// <summary>
    /// Overwrite defaults to false.
    /// </summary>
    WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult Save(
        WinUiMigrationProductionCutoverSwitchPlan plan,
        string directoryPath,
        bool overwrite = false);
    WinUiMigrationProductionCutoverSwitchPlanEvidenceFileResult Load(string directoryPath);
}
