/*
 * Declares how an operator machine evidence status is persisted: saving it into a directory,
 * loading it back, and getting a default directory.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationOperatorMachineEvidenceStatusFileService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    /// <summary>
    /// The overwrite flag is false unless the caller passes true.
    /// </summary>
    WinUiMigrationOperatorMachineEvidenceStatusFileResult Save(
        WinUiMigrationOperatorMachineEvidenceStatus status,
        string directoryPath,
        bool overwrite = false);
    WinUiMigrationOperatorMachineEvidenceStatusFileResult Load(string directoryPath);
}
