namespace DradeRen.Core.Migration;

/// <summary>
/// Evaluates a cutover safety review from a single request object.
/// </summary>
public interface IWinUiMigrationCutoverSafetyReviewService
{
    WinUiMigrationCutoverSafetyReview Evaluate(WinUiMigrationCutoverSafetyReviewRequest request);
}
