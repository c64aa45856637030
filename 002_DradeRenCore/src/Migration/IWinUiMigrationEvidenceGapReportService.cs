namespace DradeRen.Core.Migration;

/// <summary>
/// Lists the open evidence gaps of a migration evidence manifest.
/// </summary>
public interface IWinUiMigrationEvidenceGapReportService
{
    WinUiMigrationEvidenceGapReport Evaluate(WinUiMigrationEvidenceManifest? manifest);
}
