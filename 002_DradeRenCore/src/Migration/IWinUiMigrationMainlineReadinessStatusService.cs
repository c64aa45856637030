/*
 * Declares a default summary path lookup and two ways to build a mainline readiness status: from a
 * repository root or directly from a summary path.
 */
namespace DradeRen.Core.Migration;

public interface IWinUiMigrationMainlineReadinessStatusService
{
    string GetDefaultSummaryPath(string? repositoryRootPath = null);
    WinUiMigrationMainlineReadinessStatus BuildDefaultStatus(string? repositoryRootPath = null);
    WinUiMigrationMainlineReadinessStatus BuildStatus(string? summaryPath = null);
}
