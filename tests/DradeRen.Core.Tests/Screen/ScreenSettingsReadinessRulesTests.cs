/*
 * Checks the order of readiness checks in ScreenSettingsReadinessEvidenceService and that the
 * capture and input gates stay closed unless every matrix is complete. Each case sets valid or
 * empty desktop bounds, an allowed or blocked mouse probe, the matrix flags, and whether the
 * capture gate was requested.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Screen;
using Xunit;

namespace DradeRen.Core.Tests.Screen;

public class ScreenSettingsReadinessRulesTests
{
    private static readonly AutomationBounds Desktop = new(0, 0, 1920, 1080);

    private readonly ScreenSettingsReadinessEvidenceService service = new();

    /// <summary>
    /// A mouse-move probe at the origin of the test desktop, with its stop text set by the allowed
    /// flag.
    /// </summary>
    private static AutomationProbeResult Probe(bool allowed)
    {
        return new AutomationProbeResult(allowed, "MouseMove", new AutomationPoint(0, 0), Desktop, null, allowed ? "allowed" : "blocked");
    }

    [Theory]
    // The first failing check wins: bounds, then the mouse probe, then a gate asked for early.
    [InlineData(false, false, true, false, "screen-settings-bounds-unavailable")]
    [InlineData(true, false, true, false, "screen-settings-mouse-probe-unsafe")]
    [InlineData(true, true, true, false, "screen-settings-gate-open-before-matrix")]
    [InlineData(true, true, true, true, "")]
    [InlineData(true, true, false, false, "")]
    public void StopReasonFollowsTheCheckOrder(bool boundsValid, bool mouseAllowed, bool gateRequested, bool matricesComplete, string stopReason)
    {
        // One flag fills all three matrix arguments, so the cases cover only all complete or all
        // incomplete.
        ScreenSettingsReadinessEvidence evidence = service.Evaluate(
            boundsValid ? Desktop : AutomationBounds.Empty,
            Probe(mouseAllowed),
            matricesComplete,
            matricesComplete,
            matricesComplete,
            captureGateRequested: gateRequested);

        Assert.Equal(stopReason, evidence.StopReason);
        // The last case shows that incomplete matrices do not block readiness when no gate is
        // asked for; they only keep the gates closed.
        Assert.Equal(stopReason.Length == 0, evidence.IsReady);
        // Gates open only with every matrix complete, whatever was requested.
        Assert.Equal(!matricesComplete, evidence.CaptureGateMustRemainClosed);
        Assert.Equal(!matricesComplete, evidence.InputGateMustRemainClosed);
    }
}
