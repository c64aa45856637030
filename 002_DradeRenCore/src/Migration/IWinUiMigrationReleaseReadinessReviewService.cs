/*
 * Declares evaluating, saving and loading release readiness review results, plus a default
 * evidence directory lookup with an optional local app data path.
 */
namespace DradeRen.Core.Migration;

public interface IWinUiMigrationReleaseReadinessReviewService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    WinUiMigrationReleaseReadinessReviewResult Evaluate(WinUiMigrationReleaseReadinessReviewRequest request);
    /// <summary>
    /// Overwrite defaults to false, and Save takes the request.
    /// </summary>
    WinUiMigrationReleaseReadinessReviewResult Save(WinUiMigrationReleaseReadinessReviewRequest request, string directoryPath, bool overwrite = false);
    WinUiMigrationReleaseReadinessReviewResult Load(string directoryPath);
}
