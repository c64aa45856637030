/*
 * Declares building screen settings readiness evidence from desktop bounds and a mouse safety
 * probe result.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Settings;

namespace DradeRen.Core.Screen;

public interface IScreenSettingsReadinessEvidenceService
{
    /// <summary>
    /// All five matrix and gate flags default to false, so any flag a caller omits is passed as
    /// false.
    /// </summary>
    ScreenSettingsReadinessEvidence Evaluate(
        AutomationBounds desktopBounds,
        AutomationProbeResult mouseSafetyResult,
        bool dpiMatrixComplete = false,
        bool multiMonitorMatrixComplete = false,
        bool administratorMatrixComplete = false,
        bool captureGateRequested = false,
        bool inputGateRequested = false);
}
