/*
 * Declares how to locate the pipeline summary path and build a Gate 8 formal cutover status.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationGate8FormalCutoverStatusService
{
    string GetDefaultPipelineSummaryPath(string? repositoryRootPath = null);
    /// <summary>
    /// BuildDefaultStatus takes a repository root and BuildStatus takes a summary path, and both
    /// arguments are optional.
    /// </summary>
    WinUiMigrationGate8FormalCutoverStatus BuildDefaultStatus(string? repositoryRootPath = null);
    WinUiMigrationGate8FormalCutoverStatus BuildStatus(string? pipelineSummaryPath = null);
}
