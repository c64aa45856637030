/*
 * Holds the inputs for building a cutover switch plan, set once through the constructor. The three
 * review objects are stored as given and may be null, while null text inputs become empty strings
 * so that consumers only need to test for empty or whitespace.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationProductionCutoverSwitchPlanRequest
{
    public WinUiMigrationProductionCutoverSwitchPlanRequest(
        WinUiMigrationEvidenceManifest? manifest,
        WinUiMigrationCutoverSafetyReview? cutoverSafetyReview,
        WinUiMigrationManualApprovalReview? manualApprovalReview,
        string? candidatePackagePath,
        string? candidatePackageEvidenceId,
        string? rollbackBaselinePath,
        string? rollbackRunbookPath,
        bool rollbackCommandReviewed,
        string? operatorConfirmation,
        bool winUiProductionCutoverCommandReportedEnabled)
    {
        Manifest = manifest;
        CutoverSafetyReview = cutoverSafetyReview;
        ManualApprovalReview = manualApprovalReview;
        // Only null is replaced by an empty string. Whitespace-only text is kept unchanged.
        CandidatePackagePath = candidatePackagePath ?? string.Empty;
        CandidatePackageEvidenceId = candidatePackageEvidenceId ?? string.Empty;
        RollbackBaselinePath = rollbackBaselinePath ?? string.Empty;
        RollbackRunbookPath = rollbackRunbookPath ?? string.Empty;
        RollbackCommandReviewed = rollbackCommandReviewed;
        OperatorConfirmation = operatorConfirmation ?? string.Empty;
        // The reported enabled state is stored exactly as given, without any check here.
        WinUiProductionCutoverCommandReportedEnabled =
            winUiProductionCutoverCommandReportedEnabled;
    }

    public WinUiMigrationEvidenceManifest? Manifest { get; }

    public WinUiMigrationCutoverSafetyReview? CutoverSafetyReview { get; }

    public WinUiMigrationManualApprovalReview? ManualApprovalReview { get; }

    public string CandidatePackagePath { get; }

    public string CandidatePackageEvidenceId { get; }

    public string RollbackBaselinePath { get; }

    public string RollbackRunbookPath { get; }

    public bool RollbackCommandReviewed { get; }

    public string OperatorConfirmation { get; }

    public bool WinUiProductionCutoverCommandReportedEnabled { get; }
}
