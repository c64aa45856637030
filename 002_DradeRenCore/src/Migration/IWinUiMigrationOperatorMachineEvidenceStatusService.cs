/*
 * Declares building an operator machine evidence status from optional environment and line-capture
 * evidence directories.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationOperatorMachineEvidenceStatusService
{
    WinUiMigrationOperatorMachineEvidenceStatus BuildStatus(
        string? environmentEvidenceDirectoryPath = null,
        string? lineCaptureEvidenceDirectoryPath = null);
}
