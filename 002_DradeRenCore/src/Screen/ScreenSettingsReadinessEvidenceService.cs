/*
 * Turns desktop bounds, a mouse safety probe and three matrix-completion flags into a
 * ScreenSettingsReadinessEvidence. Evaluate normalizes null inputs, decides whether the capture
 * and input gates must stay closed and picks the first failing check as the stop reason. It then
 * builds a message and hashes the inputs into an evidence ID. Readiness and gate eligibility are
 * separate, so evidence can be ready while both gates must remain closed.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using DradeRen.Core.Automation;

namespace DradeRen.Core.Screen;

public sealed class ScreenSettingsReadinessEvidenceService : IScreenSettingsReadinessEvidenceService
{
    public ScreenSettingsReadinessEvidence Evaluate(
        AutomationBounds desktopBounds,
        AutomationProbeResult mouseSafetyResult,
        bool dpiMatrixComplete = false,
        bool multiMonitorMatrixComplete = false,
        bool administratorMatrixComplete = false,
        bool captureGateRequested = false,
        bool inputGateRequested = false)
    {
        var normalizedDesktopBounds = desktopBounds ?? AutomationBounds.Empty;
        var normalizedMouseSafetyResult = mouseSafetyResult ?? new AutomationProbeResult(
            false,
            "MouseMove",
            new AutomationPoint(0, 0),
            normalizedDesktopBounds,
            null,
            "Mouse safety result was not provided.");

        var desktopBoundsAvailable = normalizedDesktopBounds.IsValid;
        var mouseSafetyAllowed = normalizedMouseSafetyResult.IsAllowed;
        // Either gate may open only when all three matrices are complete, and requesting either
        // gate earlier blocks readiness. For example, if dpi and multi-monitor are complete but
        // administrator is not and capture is requested, the stop reason is
        // "screen-settings-gate-open-before-matrix". With no gate requested, the same input is
        // ready but both gates stay closed.
        var matrixComplete = dpiMatrixComplete && multiMonitorMatrixComplete && administratorMatrixComplete;
        var captureGateMustRemainClosed = !matrixComplete;
        var inputGateMustRemainClosed = !matrixComplete;
        var gateRequestedBeforeMatrix = !matrixComplete && (captureGateRequested || inputGateRequested);
        var stopReason = GetStopReason(
            desktopBoundsAvailable,
            mouseSafetyAllowed,
            gateRequestedBeforeMatrix);
        // Readiness depends only on the stop reason, so incomplete matrices alone never block it.
        var isReady = string.IsNullOrWhiteSpace(stopReason);
        var message = isReady
            ? GetReadyMessage(captureGateMustRemainClosed, inputGateMustRemainClosed)
            : "Screen settings readiness evidence is blocked: " + stopReason + ".";
        var evidenceId = CreateEvidenceId(
            isReady,
            stopReason,
            normalizedDesktopBounds.ToString(),
            mouseSafetyAllowed,
            dpiMatrixComplete,
            multiMonitorMatrixComplete,
            administratorMatrixComplete,
            captureGateRequested,
            inputGateRequested);

        return new ScreenSettingsReadinessEvidence(
            isReady,
            desktopBoundsAvailable,
            mouseSafetyAllowed,
            dpiMatrixComplete,
            multiMonitorMatrixComplete,
            administratorMatrixComplete,
            captureGateRequested,
            inputGateRequested,
            captureGateMustRemainClosed,
            inputGateMustRemainClosed,
            normalizedDesktopBounds,
            normalizedMouseSafetyResult,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Checks run in a fixed priority order, so invalid bounds are reported even when the mouse
    /// probe also failed. An empty string means there is no blocker.
    /// </summary>
    private static string GetStopReason(
        bool desktopBoundsAvailable,
        bool mouseSafetyAllowed,
        bool gateRequestedBeforeMatrix)
    {
        if (!desktopBoundsAvailable)
        {
            return "screen-settings-bounds-unavailable";
        }

        if (!mouseSafetyAllowed)
        {
            return "screen-settings-mouse-probe-unsafe";
        }

        if (gateRequestedBeforeMatrix)
        {
            return "screen-settings-gate-open-before-matrix";
        }

        return string.Empty;
    }

    private static string GetReadyMessage(
        bool captureGateMustRemainClosed,
        bool inputGateMustRemainClosed)
    {
        if (captureGateMustRemainClosed || inputGateMustRemainClosed)
        {
            return "Screen settings read-only readiness evidence passed; capture and input gates must remain closed.";
        }

        return "Screen settings readiness evidence passed; capture and input gates are eligible for cutover.";
    }

    /// <summary>
    /// Joins the parts with '|' using invariant formatting, where booleans become True or False and
    /// nulls become empty. It hashes the result with SHA-256 and appends the first 8 bytes as 16
    /// lowercase hex characters after the prefix. The same inputs always give the same ID, and the
    /// bounds contribute through their ToString text.
    /// </summary>
    private static string CreateEvidenceId(params object[] parts)
    {
        var value = string.Join(
            "|",
            parts.Select(part => Convert.ToString(part, CultureInfo.InvariantCulture) ?? string.Empty));
        var bytes = Encoding.UTF8.GetBytes(value);
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(bytes);
        var builder = new StringBuilder("screen-settings-readiness-", 32 + 19);

        for (var index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }
}
