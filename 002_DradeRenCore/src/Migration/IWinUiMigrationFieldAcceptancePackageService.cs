namespace DradeRen.Core.Migration;

/// <summary>
/// Packages the manifest and its reviews into one field acceptance evidence directory.
/// </summary>
public interface IWinUiMigrationFieldAcceptancePackageService
{
    string GetDefaultEvidenceDirectory(string? localAppDataPath = null);
    WinUiMigrationFieldAcceptancePackageResult Save(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationEvidenceGapReport gapReport,
        WinUiMigrationCutoverSafetyReview safetyReview,
        WinUiMigrationManualApprovalReview manualApprovalReview,
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        string directoryPath,
        bool overwrite = false);
    WinUiMigrationFieldAcceptancePackageResult Load(string directoryPath);
}
