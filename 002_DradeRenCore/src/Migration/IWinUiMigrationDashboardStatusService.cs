namespace DradeRen.Core.Migration;

/// <summary>
/// Builds the read-only migration dashboard status.
/// </summary>
public interface IWinUiMigrationDashboardStatusService
{
    WinUiMigrationDashboardStatus BuildStatus();
}
