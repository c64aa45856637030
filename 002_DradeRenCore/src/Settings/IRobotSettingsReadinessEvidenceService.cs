/*
 * Declares building robot settings readiness evidence from one settings load result and one save
 * result.
 */
namespace DradeRen.Core.Settings;

public interface IRobotSettingsReadinessEvidenceService
{
    RobotSettingsReadinessEvidence Build(SettingsLoadResult loadResult, SettingsSaveResult saveResult);
}
