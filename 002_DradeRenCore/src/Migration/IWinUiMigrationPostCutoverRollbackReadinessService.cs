/*
 * Declares evaluating, saving and loading post-cutover rollback readiness results, along with a
 * default evidence directory lookup.
 */
namespace DradeRen.Core.Migration;

public interface IWinUiMigrationPostCutoverRollbackReadinessService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    WinUiMigrationPostCutoverRollbackReadinessResult Evaluate(WinUiMigrationPostCutoverRollbackReadinessRequest request);
    /// <summary>
    /// Save takes the request, not a result, and overwrite defaults to false.
    /// </summary>
    WinUiMigrationPostCutoverRollbackReadinessResult Save(WinUiMigrationPostCutoverRollbackReadinessRequest request, string directoryPath, bool overwrite = false);
    WinUiMigrationPostCutoverRollbackReadinessResult Load(string directoryPath);
}
