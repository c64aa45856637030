/*
 * Declares a single evaluation that turns a manual approval review request into a review.
 */
namespace DradeRen.Core.Migration;

public interface IWinUiMigrationManualApprovalReviewService
{
    WinUiMigrationManualApprovalReview Evaluate(WinUiMigrationManualApprovalReviewRequest request);
}
