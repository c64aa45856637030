namespace DradeRen.Core.Migration;

/// <summary>
/// Combines the upstream reviews into one cutover master gate verdict.
/// </summary>
public interface IWinUiMigrationCutoverMasterGateService
{
    WinUiMigrationCutoverMasterGate Evaluate(WinUiMigrationCutoverMasterGateRequest request);
}
