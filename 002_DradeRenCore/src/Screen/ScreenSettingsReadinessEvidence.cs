/*
 * Immutable record of one screen-settings readiness evaluation. It holds the input flags, the gate
 * decisions derived from them and the normalized desktop bounds and mouse probe. It also holds the
 * resulting message, evidence ID and stop reason. ScreenSettingsReadinessEvidenceService computes
 * these values, and the constructor stores them as given without checking that IsReady agrees with
 * the other flags.
 */
using DradeRen.Core.Automation;

namespace DradeRen.Core.Screen;

public sealed class ScreenSettingsReadinessEvidence
{
    public ScreenSettingsReadinessEvidence(
        bool isReady,
        bool desktopBoundsAvailable,
        bool mouseSafetyAllowed,
        bool dpiMatrixComplete,
        bool multiMonitorMatrixComplete,
        bool administratorMatrixComplete,
        bool captureGateRequested,
        bool inputGateRequested,
        bool captureGateMustRemainClosed,
        bool inputGateMustRemainClosed,
        AutomationBounds desktopBounds,
        AutomationProbeResult mouseSafetyResult,
        string message,
        string evidenceId,
        string stopReason)
    {
        IsReady = isReady;
        DesktopBoundsAvailable = desktopBoundsAvailable;
        MouseSafetyAllowed = mouseSafetyAllowed;
        DpiMatrixComplete = dpiMatrixComplete;
        MultiMonitorMatrixComplete = multiMonitorMatrixComplete;
        AdministratorMatrixComplete = administratorMatrixComplete;
        CaptureGateRequested = captureGateRequested;
        InputGateRequested = inputGateRequested;
        CaptureGateMustRemainClosed = captureGateMustRemainClosed;
        InputGateMustRemainClosed = inputGateMustRemainClosed;
        DesktopBounds = desktopBounds ?? AutomationBounds.Empty;
        // A missing probe becomes a not-allowed "MouseMove" result at point (0, 0) with empty
        // bounds, so MouseSafetyResult is never null. The service's own fallback uses the desktop
        // bounds instead of empty bounds.
        MouseSafetyResult = mouseSafetyResult ?? new AutomationProbeResult(
            false,
            "MouseMove",
            new AutomationPoint(0, 0),
            AutomationBounds.Empty,
            null,
            "Mouse safety result was not provided.");
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    /// <summary>
    /// When produced by the service, this is true only when no stop reason was found, that is, when
    /// StopReason is empty.
    /// </summary>
    public bool IsReady { get; }

    public bool DesktopBoundsAvailable { get; }

    public bool MouseSafetyAllowed { get; }

    public bool DpiMatrixComplete { get; }

    public bool MultiMonitorMatrixComplete { get; }

    public bool AdministratorMatrixComplete { get; }

    public bool CaptureGateRequested { get; }

    public bool InputGateRequested { get; }

    /// <summary>
    /// When produced by the service, both must-remain-closed flags are true whenever any of the
    /// three matrix flags is false.
    /// </summary>
    public bool CaptureGateMustRemainClosed { get; }

    public bool InputGateMustRemainClosed { get; }

    public AutomationBounds DesktopBounds { get; }

    public AutomationProbeResult MouseSafetyResult { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}
