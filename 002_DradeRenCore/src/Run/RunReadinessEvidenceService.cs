/*
 * Builds a RunReadinessEvidence from a settings load result, a dry-run result, a capture parity
 * gate result and an environment smoke matrix result, plus two operator flags. Evaluate derives
 * each gate flag, treating null inputs as not ready, and combines the flags into dry-run readiness
 * and pilot readiness. The same inputs then feed ResolveStopReason, ResolveMessage and
 * BuildSummaryLines, and are hashed into an evidence id. Real execution is never allowed here:
 * canStartRealExecution is fixed false, and even a fully ready result carries a stop reason saying
 * so. All helpers are static.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Line;
using DradeRen.Core.Settings;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

namespace DradeRen.Core.Run;

public sealed class RunReadinessEvidenceService : IRunReadinessEvidenceService
{
    /// <summary>
    /// The dry run counts as stopped before input only if a step with exactly this action name,
    /// compared case-sensitively, has Succeeded status.
    /// </summary>
    private const string StopBeforeInputActionName = "Stop before input";

    public RunReadinessEvidence Evaluate(
        SettingsLoadResult settings,
        LineDryRunResult lineDryRun,
        LineFriendCaptureParityGateEvidence captureParityGateEvidence,
        EnvironmentSmokeMatrixEvidence environmentSmokeMatrixEvidence,
        bool operatorReviewedDryRun = false,
        bool requestRealExecution = false)
    {
        // Only settings is required; each of the other three evidence arguments may be null and
        // then becomes a not-ready flag below.
        ArgumentNullException.ThrowIfNull(settings);

        // A missing key reads as an empty string, so an absent status fails the Loaded test
        // instead of throwing.
        string settingsStatus = GetValue(settings.Values, "Settings.Status");
        string settingsFilePath = GetValue(settings.Values, "Settings.FilePath");
        // The load result and the status text must both agree; the status compares
        // case-insensitively, so "loaded" also passes.
        bool settingsLoaded =
            settings.IsSuccess &&
            string.Equals(settingsStatus, "Loaded", StringComparison.OrdinalIgnoreCase);
        bool lineDryRunReady = lineDryRun?.IsSuccess ?? false;
        // The "== true" comparison turns the null produced by a missing dry run into false.
        bool lineDryRunStoppedBeforeInput = lineDryRun?.Steps.Any(step =>
            string.Equals(step.ActionName, StopBeforeInputActionName, StringComparison.Ordinal) &&
            step.Status == AutomationActionStatus.Succeeded) == true;
        bool captureParityGateReady = captureParityGateEvidence?.IsReady ?? false;
        // Needs both IsReady and MatrixComplete; a null matrix stops at the first operand, so
        // MatrixComplete is not read on null.
        bool environmentMatrixReady =
            environmentSmokeMatrixEvidence?.IsReady == true &&
            environmentSmokeMatrixEvidence.MatrixComplete;
        bool isReadyForDryRunReview =
            settingsLoaded &&
            lineDryRunReady &&
            lineDryRunStoppedBeforeInput;
        // Pilot readiness includes dry-run readiness, so it can never be true while dry-run
        // readiness is false.
        bool isReadyForPilotReview =
            isReadyForDryRunReview &&
            captureParityGateReady &&
            environmentMatrixReady &&
            operatorReviewedDryRun;
        // Fixed values: nothing in this service can enable real execution, and a later input
        // cutover is always reported as required.
        bool canStartRealExecution = false;
        bool futureInputCutoverRequired = true;
        // requestRealExecution is not passed here; it changes only the message, the summary lines
        // and the evidence id.
        string stopReason = ResolveStopReason(
            settingsLoaded,
            lineDryRun,
            lineDryRunReady,
            lineDryRunStoppedBeforeInput,
            captureParityGateEvidence,
            captureParityGateReady,
            environmentSmokeMatrixEvidence,
            environmentMatrixReady,
            operatorReviewedDryRun);
        string message = ResolveMessage(isReadyForDryRunReview, isReadyForPilotReview, stopReason, requestRealExecution);

        IReadOnlyList<string> summaryLines = BuildSummaryLines(
            settingsStatus,
            settingsFilePath,
            settingsLoaded,
            lineDryRun,
            lineDryRunReady,
            lineDryRunStoppedBeforeInput,
            captureParityGateEvidence,
            captureParityGateReady,
            environmentSmokeMatrixEvidence,
            environmentMatrixReady,
            operatorReviewedDryRun,
            requestRealExecution);

        // The step and log counts and both gate ids are hashed along with the flags, so a dry run
        // with one more log entry gives a different id even when every flag is identical.
        string evidenceId = CreateEvidenceId(
            isReadyForDryRunReview,
            isReadyForPilotReview,
            canStartRealExecution,
            stopReason,
            settingsStatus,
            settingsFilePath,
            lineDryRunReady,
            lineDryRunStoppedBeforeInput,
            lineDryRun?.Steps.Count ?? 0,
            lineDryRun?.LogEntries.Count ?? 0,
            captureParityGateEvidence?.EvidenceId ?? string.Empty,
            captureParityGateReady,
            environmentSmokeMatrixEvidence?.EvidenceId ?? string.Empty,
            environmentMatrixReady,
            operatorReviewedDryRun,
            requestRealExecution);

        return new RunReadinessEvidence(
            isReadyForDryRunReview: isReadyForDryRunReview,
            isReadyForPilotReview: isReadyForPilotReview,
            canStartRealExecution: canStartRealExecution,
            settingsLoaded: settingsLoaded,
            lineDryRunReady: lineDryRunReady,
            lineDryRunStoppedBeforeInput: lineDryRunStoppedBeforeInput,
            captureParityGateReady: captureParityGateReady,
            environmentMatrixReady: environmentMatrixReady,
            operatorReviewedDryRun: operatorReviewedDryRun,
            requestRealExecution: requestRealExecution,
            futureInputCutoverRequired: futureInputCutoverRequired,
            settingsStatus: settingsStatus,
            settingsFilePath: settingsFilePath,
            lineCaptureGateEvidenceId: captureParityGateEvidence?.EvidenceId ?? string.Empty,
            environmentMatrixEvidenceId: environmentSmokeMatrixEvidence?.EvidenceId ?? string.Empty,
            dryRunStepCount: lineDryRun?.Steps.Count ?? 0,
            dryRunLogEntryCount: lineDryRun?.LogEntries.Count ?? 0,
            summaryLines: summaryLines,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason);
    }

    /// <summary>
    /// Returns the first failing gate in this order: settings, dry-run presence, dry-run success,
    /// stop-before-input step, capture gate, environment matrix, operator review. When everything
    /// passes it still returns run-readiness-real-execution-disabled, so the stop reason is never
    /// empty.
    /// </summary>
    private static string ResolveStopReason(
        bool settingsLoaded,
        LineDryRunResult lineDryRun,
        bool lineDryRunReady,
        bool lineDryRunStoppedBeforeInput,
        LineFriendCaptureParityGateEvidence captureParityGateEvidence,
        bool captureParityGateReady,
        EnvironmentSmokeMatrixEvidence environmentSmokeMatrixEvidence,
        bool environmentMatrixReady,
        bool operatorReviewedDryRun)
    {
        if (!settingsLoaded)
        {
            return "run-readiness-settings-not-loaded";
        }

        if (lineDryRun is null)
        {
            return "run-readiness-line-dry-run-missing";
        }

        if (!lineDryRunReady)
        {
            return "run-readiness-line-dry-run-blocked";
        }

        if (!lineDryRunStoppedBeforeInput)
        {
            return "run-readiness-stop-before-input-missing";
        }

        if (captureParityGateEvidence is null)
        {
            return "run-readiness-line-capture-gate-missing";
        }

        if (!captureParityGateReady)
        {
            // A blocked gate forwards its own non-blank stop reason, so the result can carry a
            // code that lacks the run-readiness- prefix.
            return string.IsNullOrWhiteSpace(captureParityGateEvidence.StopReason)
                ? "run-readiness-line-capture-gate-blocked"
                : captureParityGateEvidence.StopReason;
        }

        if (environmentSmokeMatrixEvidence is null)
        {
            return "run-readiness-environment-matrix-missing";
        }

        if (!environmentMatrixReady)
        {
            return string.IsNullOrWhiteSpace(environmentSmokeMatrixEvidence.StopReason)
                ? "run-readiness-environment-matrix-blocked"
                : environmentSmokeMatrixEvidence.StopReason;
        }

        if (!operatorReviewedDryRun)
        {
            return "run-readiness-dry-run-review-missing";
        }

        return "run-readiness-real-execution-disabled";
    }

    /// <summary>
    /// Picks the message by the furthest stage reached; requestRealExecution only switches between
    /// two wordings of the same disabled notice.
    /// </summary>
    private static string ResolveMessage(
        bool isReadyForDryRunReview,
        bool isReadyForPilotReview,
        string stopReason,
        bool requestRealExecution)
    {
        if (!isReadyForDryRunReview)
        {
            return "Run dry-run readiness is blocked: " + stopReason + ".";
        }

        if (!isReadyForPilotReview)
        {
            return "Run dry-run evidence can be reviewed, but pilot review is blocked: " + stopReason + ".";
        }

        return requestRealExecution
            ? "Run pilot review evidence is complete, but real execution remains disabled until WinUI input cutover is approved."
            : "Run pilot review evidence is complete. Real execution remains disabled until WinUI input cutover is approved.";
    }

    /// <summary>
    /// Always eight fixed lines, plus a ninth with matrix case counts when matrix evidence exists,
    /// for example "Environment matrix cases: 5/6 passed, missing 1".
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(
        string settingsStatus,
        string settingsFilePath,
        bool settingsLoaded,
        LineDryRunResult lineDryRun,
        bool lineDryRunReady,
        bool lineDryRunStoppedBeforeInput,
        LineFriendCaptureParityGateEvidence captureParityGateEvidence,
        bool captureParityGateReady,
        EnvironmentSmokeMatrixEvidence environmentSmokeMatrixEvidence,
        bool environmentMatrixReady,
        bool operatorReviewedDryRun,
        bool requestRealExecution)
    {
        List<string> lines =
        [
            $"Settings loaded: {FormatBoolean(settingsLoaded)} ({FormatUnknown(settingsStatus)})",
            "Settings file: " + FormatUnknown(settingsFilePath),
            $"LINE dry-run ready: {FormatBoolean(lineDryRunReady)}; stop-before-input: {FormatBoolean(lineDryRunStoppedBeforeInput)}; steps: {(lineDryRun?.Steps.Count ?? 0).ToString(CultureInfo.InvariantCulture)}",
            "LINE capture gate ready: " + FormatBoolean(captureParityGateReady) +
                "; evidence: " + FormatUnknown(captureParityGateEvidence?.EvidenceId ?? string.Empty),
            "Environment matrix ready: " + FormatBoolean(environmentMatrixReady) +
                "; evidence: " + FormatUnknown(environmentSmokeMatrixEvidence?.EvidenceId ?? string.Empty),
            "Operator reviewed dry-run: " + FormatBoolean(operatorReviewedDryRun),
            "Real execution requested: " + FormatBoolean(requestRealExecution),
            "Real execution: Disabled until WinUI input cutover approval",
        ];

        // The counts line is added for any non-null matrix, ready or not.
        if (environmentSmokeMatrixEvidence is not null)
        {
            lines.Add(
                $"Environment matrix cases: {environmentSmokeMatrixEvidence.PassedRequiredCaseCount.ToString(CultureInfo.InvariantCulture)}/{environmentSmokeMatrixEvidence.RequiredCaseCount.ToString(CultureInfo.InvariantCulture)} passed, " +
                $"missing {environmentSmokeMatrixEvidence.MissingRequiredCaseCount.ToString(CultureInfo.InvariantCulture)}");
        }

        return lines;
    }

    private static string GetValue(IReadOnlyDictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out string? value) ? value : string.Empty;
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }

    /// <summary>
    /// Joins invariant-culture strings with "|", hashes the UTF-8 bytes with SHA-256, and appends
    /// the first 8 bytes as hex to "run-readiness-". That gives 14 prefix characters plus 16
    /// digits, which fits within the initial capacity of 45.
    /// </summary>
    private static string CreateEvidenceId(params object[] parts)
    {
        string source = string.Join("|", parts.Select(part => Convert.ToString(part, CultureInfo.InvariantCulture) ?? string.Empty));
        byte[] bytes = Encoding.UTF8.GetBytes(source);
        byte[] hash = SHA256.HashData(bytes);
        StringBuilder builder = new("run-readiness-", 45);

        for (int index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }
}
