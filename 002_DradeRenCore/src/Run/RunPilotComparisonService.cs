/*
 * Decides whether a side-by-side pilot comparison can be marked complete, from five prior evidence
 * objects (pilot readiness, WinUI readiness, LINE capture gate, environment matrix, rehearsal
 * execution) and seven operator review flags in the request. Evaluate first works out a readiness
 * flag for each evidence object. It also checks whether each ID cited inside the pilot readiness
 * evidence equals the ID of the object actually supplied. ResolveStopReason turns those flags into
 * the first failing check, or an empty string when all pass, and that value sets the completion
 * flag and message. The same flags and IDs feed the difference lines, the summary lines and a
 * hashed evidence ID.
 */
using System.Globalization;

namespace DradeRen.Core.Run;

public sealed class RunPilotComparisonService : IRunPilotComparisonService
{
    /// <summary>
    /// CreateEvidenceId appends 16 hex characters to this prefix, so every generated ID has the
    /// same fixed length.
    /// </summary>
    private const string EvidenceIdPrefix = "run-pilot-comparison-";

    /// <summary>
    /// Keeps no state between calls, so the same request always yields the same flags, lines and
    /// evidence ID. A null request throws. Null evidence objects inside the request are allowed and
    /// surface later as "missing" stop reasons rather than exceptions.
    /// </summary>
    public RunPilotComparisonEvidence Evaluate(RunPilotComparisonRequest request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        var pilotReadiness = request.PilotReadinessEvidence;
        var winUiReadiness = request.WinUiReadinessEvidence;
        var lineGate = request.LineCaptureGateEvidence;
        var environment = request.EnvironmentEvidence;
        var rehearsal = request.RehearsalExecution;

        // Pilot readiness counts only if it allows pilot review, still reports the WinUI Start
        // command as not executable, still requires real input to stay disabled, and carries a
        // non-blank ID. A null object is simply not ready.
        var pilotReadinessReady = pilotReadiness != null
            && pilotReadiness.CanEnterPilotReview
            && !pilotReadiness.WinUiStartCommandCanExecute
            && pilotReadiness.WinUiRealInputMustRemainDisabled
            && HasText(pilotReadiness.EvidenceId);
        // WinUI readiness must be ready for pilot review yet unable to start real execution. Real
        // input must still be required to stay disabled.
        var winUiReadinessReady = winUiReadiness != null
            && winUiReadiness.IsReadyForPilotReview
            && !winUiReadiness.CanStartRealExecution
            && winUiReadiness.WinUiRealInputMustRemainDisabled
            && HasText(winUiReadiness.EvidenceId);
        // The LINE gate must be ready and also usable as the WinForms capture oracle; being ready
        // alone is not enough.
        var lineCaptureReady = lineGate != null
            && lineGate.IsReady
            && lineGate.CanUseAsWinFormsCaptureOracle
            && lineGate.WinUiRealInputMustRemainDisabled
            && HasText(lineGate.EvidenceId);
        // Cross-check that the gate ID recorded in the pilot readiness evidence equals the ID of
        // the gate actually loaded. Two blank IDs count as a mismatch, not a match.
        var lineCaptureEvidenceMatches = EvidenceMatches(
            pilotReadiness?.LineCaptureGateEvidenceId,
            lineGate?.EvidenceId);
        // The environment matrix must be complete, and its capture input gate must still be
        // required closed.
        var environmentReady = environment != null
            && environment.IsReady
            && environment.MatrixComplete
            && environment.CaptureInputGateMustRemainClosed
            && HasText(environment.EvidenceId);
        var environmentEvidenceMatches = EvidenceMatches(
            pilotReadiness?.EnvironmentMatrixEvidenceId,
            environment?.EvidenceId);
        // The rehearsal must be able to invoke core execution but not send real input. It must be
        // flagged as a rehearsal and must report that no real input was sent, so a result with
        // RealInputSent true fails here.
        var rehearsalReady = rehearsal != null
            && rehearsal.CanInvokeCoreExecution
            && !rehearsal.CanSendRealInput
            && rehearsal.SwitchEvidenceReady
            && rehearsal.DryRunReady
            && rehearsal.IsRehearsal
            && !rehearsal.RealInputSent
            && HasText(rehearsal.EvidenceId);
        var rehearsalEvidenceMatches = EvidenceMatches(
            pilotReadiness?.RehearsalEvidenceId,
            rehearsal?.EvidenceId);
        // The arguments follow the order of the checks inside: for each evidence source, presence
        // comes first, then readiness, then ID match, and the operator review flags come last.
        var stopReason = ResolveStopReason(
            pilotReadiness,
            pilotReadinessReady,
            winUiReadiness,
            winUiReadinessReady,
            lineGate,
            lineCaptureReady,
            lineCaptureEvidenceMatches,
            environment,
            environmentReady,
            environmentEvidenceMatches,
            rehearsal,
            rehearsalReady,
            rehearsalEvidenceMatches,
            request.FriendListCompared,
            request.DryRunPlanCompared,
            request.EnvironmentCompared,
            request.ActionLogCompared,
            request.NoBlockingDifferences,
            request.RollbackReviewed,
            request.OperatorConfirmed);
        // Completion rests only on the stop reason: an empty string from ResolveStopReason means
        // every check passed.
        var canCompletePilotComparison = string.IsNullOrWhiteSpace(stopReason);
        var differenceLines = BuildDifferenceLines(
            pilotReadiness,
            lineGate,
            lineCaptureEvidenceMatches,
            environment,
            environmentEvidenceMatches,
            rehearsal,
            rehearsalEvidenceMatches,
            request.NoBlockingDifferences);
        // Every flag and ID goes into the hash. A change to any input, even one that leaves the
        // stop reason unchanged, therefore gives a different evidence ID. Missing objects
        // contribute empty strings.
        var evidenceId = CreateEvidenceId(
            canCompletePilotComparison,
            stopReason,
            pilotReadiness?.EvidenceId ?? string.Empty,
            winUiReadiness?.EvidenceId ?? string.Empty,
            lineGate?.EvidenceId ?? string.Empty,
            environment?.EvidenceId ?? string.Empty,
            rehearsal?.EvidenceId ?? string.Empty,
            isPilotReadinessReady: pilotReadinessReady,
            isWinUiReadinessReady: winUiReadinessReady,
            isLineCaptureReady: lineCaptureReady,
            lineCaptureEvidenceMatches: lineCaptureEvidenceMatches,
            isEnvironmentReady: environmentReady,
            environmentEvidenceMatches: environmentEvidenceMatches,
            isRehearsalReady: rehearsalReady,
            rehearsalEvidenceMatches: rehearsalEvidenceMatches,
            friendListCompared: request.FriendListCompared,
            dryRunPlanCompared: request.DryRunPlanCompared,
            environmentCompared: request.EnvironmentCompared,
            actionLogCompared: request.ActionLogCompared,
            noBlockingDifferences: request.NoBlockingDifferences,
            rollbackReviewed: request.RollbackReviewed,
            operatorConfirmed: request.OperatorConfirmed);
        // The request is passed whole because the summary prints its seven review flags as given.
        var summaryLines = BuildSummaryLines(
            canCompletePilotComparison,
            pilotReadiness,
            winUiReadiness,
            lineGate,
            environment,
            rehearsal,
            pilotReadinessReady,
            winUiReadinessReady,
            lineCaptureReady,
            lineCaptureEvidenceMatches,
            environmentReady,
            environmentEvidenceMatches,
            rehearsalReady,
            rehearsalEvidenceMatches,
            request,
            stopReason);
        // The blocked message embeds the stop reason code, e.g. "...is blocked:
        // run-pilot-comparison-rehearsal-missing."
        var message = canCompletePilotComparison
            ? "WinUI side-by-side pilot comparison is complete. Production cutover still requires a future guarded switch, Win32 adapter review, and rollback rehearsal."
            : $"WinUI side-by-side pilot comparison is blocked: {stopReason}.";

        // The cutover and WinUI fields are fixed constants, not taken from the request. Even a
        // complete comparison returns canRequestProductionCutover false and real input disabled.
        return new RunPilotComparisonEvidence(
            canCompletePilotComparison: canCompletePilotComparison,
            canRequestProductionCutover: false,
            requiresFutureProductionCutoverSwitch: true,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            pilotReadinessReady: pilotReadinessReady,
            winUiReadinessReady: winUiReadinessReady,
            lineCaptureReady: lineCaptureReady,
            lineCaptureEvidenceMatches: lineCaptureEvidenceMatches,
            environmentReady: environmentReady,
            environmentEvidenceMatches: environmentEvidenceMatches,
            rehearsalReady: rehearsalReady,
            rehearsalEvidenceMatches: rehearsalEvidenceMatches,
            friendListCompared: request.FriendListCompared,
            dryRunPlanCompared: request.DryRunPlanCompared,
            environmentCompared: request.EnvironmentCompared,
            actionLogCompared: request.ActionLogCompared,
            noBlockingDifferences: request.NoBlockingDifferences,
            rollbackReviewed: request.RollbackReviewed,
            operatorConfirmed: request.OperatorConfirmed,
            pilotReadinessEvidenceId: pilotReadiness?.EvidenceId ?? string.Empty,
            winUiReadinessEvidenceId: winUiReadiness?.EvidenceId ?? string.Empty,
            lineCaptureGateEvidenceId: lineGate?.EvidenceId ?? string.Empty,
            environmentMatrixEvidenceId: environment?.EvidenceId ?? string.Empty,
            rehearsalEvidenceId: rehearsal?.EvidenceId ?? string.Empty,
            differenceLines: differenceLines,
            summaryLines: summaryLines,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason);
    }

    /// <summary>
    /// Returns the first failed gate in a fixed priority order, so only one reason is reported even
    /// when several checks fail. Example: with all evidence ready and matching but
    /// FriendListCompared and OperatorConfirmed both false, the result is
    /// "run-pilot-comparison-friend-list-review-missing". Pilot readiness has no ID-match check of
    /// its own because it holds the IDs the others are compared against.
    /// </summary>
    private static string ResolveStopReason(
        RunPilotReadinessEvidence? pilotReadiness,
        bool pilotReadinessReady,
        RunReadinessEvidence? winUiReadiness,
        bool winUiReadinessReady,
        Line.LineFriendCaptureParityGateEvidence? lineGate,
        bool lineCaptureReady,
        bool lineCaptureEvidenceMatches,
        EnvironmentChecks.EnvironmentSmokeMatrixEvidence? environment,
        bool environmentReady,
        bool environmentEvidenceMatches,
        RunRealExecutionResult? rehearsal,
        bool rehearsalReady,
        bool rehearsalEvidenceMatches,
        bool friendListCompared,
        bool dryRunPlanCompared,
        bool environmentCompared,
        bool actionLogCompared,
        bool noBlockingDifferences,
        bool rollbackReviewed,
        bool operatorConfirmed)
    {
        // A null object is reported as missing before its readiness is tested. This keeps
        // "missing" and "blocked" apart, since the readiness flag is also false for null.
        if (pilotReadiness == null)
            return "run-pilot-comparison-readiness-missing";
        if (!pilotReadinessReady)
            return "run-pilot-comparison-readiness-blocked";
        if (winUiReadiness == null)
            return "run-pilot-comparison-winui-readiness-missing";
        if (!winUiReadinessReady)
            return "run-pilot-comparison-winui-readiness-blocked";
        if (lineGate == null)
            return "run-pilot-comparison-line-capture-missing";
        if (!lineCaptureReady)
            return "run-pilot-comparison-line-capture-blocked";
        // This is reached only when the gate itself is ready. A mismatch here means the pilot
        // readiness evidence cites a different gate ID or none at all.
        if (!lineCaptureEvidenceMatches)
            return "run-pilot-comparison-line-capture-evidence-mismatch";
        if (environment == null)
            return "run-pilot-comparison-environment-missing";
        if (!environmentReady)
            return "run-pilot-comparison-environment-blocked";
        if (!environmentEvidenceMatches)
            return "run-pilot-comparison-environment-evidence-mismatch";
        if (rehearsal == null)
            return "run-pilot-comparison-rehearsal-missing";
        if (!rehearsalReady)
            return "run-pilot-comparison-rehearsal-blocked";
        if (!rehearsalEvidenceMatches)
            return "run-pilot-comparison-rehearsal-evidence-mismatch";
        // From here on, the checks are operator review flags taken straight from the request,
        // tested in the same order as the summary lists them.
        if (!friendListCompared)
            return "run-pilot-comparison-friend-list-review-missing";
        if (!dryRunPlanCompared)
            return "run-pilot-comparison-dry-run-review-missing";
        if (!environmentCompared)
            return "run-pilot-comparison-environment-review-missing";
        if (!actionLogCompared)
            return "run-pilot-comparison-action-log-review-missing";
        if (!noBlockingDifferences)
            return "run-pilot-comparison-differences-unresolved";
        if (!rollbackReviewed)
            return "run-pilot-comparison-rollback-review-missing";
        if (!operatorConfirmed)
            return "run-pilot-comparison-operator-confirmation-missing";

        // An empty string signals success; Evaluate tests it with IsNullOrWhiteSpace to set the
        // completion flag.
        return string.Empty;
    }

    /// <summary>
    /// Lists readable ID mismatches and the unresolved-differences flag. A mismatch line is written
    /// only when at least one side has an ID. When both are blank, for example when both objects
    /// are missing, no line appears even though the match flag is false; ResolveStopReason still
    /// catches that case. If nothing is added, a single placeholder line keeps the list non-empty.
    /// </summary>
    private static IReadOnlyList<string> BuildDifferenceLines(
        RunPilotReadinessEvidence? pilotReadiness,
        Line.LineFriendCaptureParityGateEvidence? lineGate,
        bool lineCaptureEvidenceMatches,
        EnvironmentChecks.EnvironmentSmokeMatrixEvidence? environment,
        bool environmentEvidenceMatches,
        RunRealExecutionResult? rehearsal,
        bool rehearsalEvidenceMatches,
        bool noBlockingDifferences)
    {
        var lines = new List<string>();
        // Example: if the pilot cites "A" and the loaded gate has "B", the line reads "pilot=A,
        // loaded=B". If the gate is null, it reads "loaded=(unknown)".
        if (!lineCaptureEvidenceMatches && (HasText(pilotReadiness?.LineCaptureGateEvidenceId) || HasText(lineGate?.EvidenceId)))
            lines.Add($"LINE capture evidence mismatch: pilot={FormatUnknown(pilotReadiness?.LineCaptureGateEvidenceId)}, loaded={FormatUnknown(lineGate?.EvidenceId)}.");
        if (!environmentEvidenceMatches && (HasText(pilotReadiness?.EnvironmentMatrixEvidenceId) || HasText(environment?.EvidenceId)))
            lines.Add($"Environment evidence mismatch: pilot={FormatUnknown(pilotReadiness?.EnvironmentMatrixEvidenceId)}, loaded={FormatUnknown(environment?.EvidenceId)}.");
        if (!rehearsalEvidenceMatches && (HasText(pilotReadiness?.RehearsalEvidenceId) || HasText(rehearsal?.EvidenceId)))
            lines.Add($"Rehearsal evidence mismatch: pilot={FormatUnknown(pilotReadiness?.RehearsalEvidenceId)}, executor={FormatUnknown(rehearsal?.EvidenceId)}.");
        // This line can appear alongside mismatch lines, so several differences may be listed even
        // though the stop reason names only one.
        if (!noBlockingDifferences)
            lines.Add("Blocking differences have not been resolved.");
        if (lines.Count == 0)
            lines.Add("No blocking evidence differences recorded.");
        return lines;
    }

    /// <summary>
    /// Builds a fixed 18-line summary in a set order. Only the first line reflects completion; the
    /// next four are constant and mirror the fixed fields of the returned evidence. When the
    /// comparison completes, the stop reason is empty and the last line reads "(unknown)".
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(
        bool canCompletePilotComparison,
        RunPilotReadinessEvidence? pilotReadiness,
        RunReadinessEvidence? winUiReadiness,
        Line.LineFriendCaptureParityGateEvidence? lineGate,
        EnvironmentChecks.EnvironmentSmokeMatrixEvidence? environment,
        RunRealExecutionResult? rehearsal,
        bool pilotReadinessReady,
        bool winUiReadinessReady,
        bool lineCaptureReady,
        bool lineCaptureEvidenceMatches,
        bool environmentReady,
        bool environmentEvidenceMatches,
        bool rehearsalReady,
        bool rehearsalEvidenceMatches,
        RunPilotComparisonRequest request,
        string stopReason)
    {
        return
        [
            $"Pilot comparison: {(canCompletePilotComparison ? "Complete" : "Blocked")}",
            "Production cutover: Disabled",
            "Future production switch required: Yes",
            "WinUI Start command: Disabled",
            "WinUI real input: Disabled",
            $"Pilot readiness: {FormatBoolean(pilotReadinessReady)} ({FormatUnknown(pilotReadiness?.EvidenceId)})",
            $"WinUI readiness: {FormatBoolean(winUiReadinessReady)} ({FormatUnknown(winUiReadiness?.EvidenceId)})",
            $"LINE capture: {FormatBoolean(lineCaptureReady)}; matches pilot: {FormatBoolean(lineCaptureEvidenceMatches)} ({FormatUnknown(lineGate?.EvidenceId)})",
            $"Environment matrix: {FormatBoolean(environmentReady)}; matches pilot: {FormatBoolean(environmentEvidenceMatches)} ({FormatUnknown(environment?.EvidenceId)})",
            $"Rehearsal executor: {FormatBoolean(rehearsalReady)}; matches pilot: {FormatBoolean(rehearsalEvidenceMatches)} ({FormatUnknown(rehearsal?.EvidenceId)})",
            "Friend list compared: " + FormatBoolean(request.FriendListCompared),
            "Dry-run plan compared: " + FormatBoolean(request.DryRunPlanCompared),
            "Environment compared: " + FormatBoolean(request.EnvironmentCompared),
            "Action log compared: " + FormatBoolean(request.ActionLogCompared),
            "No blocking differences: " + FormatBoolean(request.NoBlockingDifferences),
            "Rollback reviewed: " + FormatBoolean(request.RollbackReviewed),
            "Operator confirmed: " + FormatBoolean(request.OperatorConfirmed),
            "Stop reason: " + FormatUnknown(stopReason)
        ];
    }

    /// <summary>
    /// Derives a short, deterministic ID from the inputs. All inputs are joined with "|" in a fixed
    /// order and hashed with SHA-256 over UTF-8. The first 8 bytes become 16 lowercase hex
    /// characters after the prefix. Reordering, adding or reformatting any field changes every ID
    /// produced for the same inputs.
    /// </summary>
    private static string CreateEvidenceId(
        bool canCompletePilotComparison,
        string stopReason,
        string pilotReadinessEvidenceId,
        string winUiReadinessEvidenceId,
        string lineCaptureGateEvidenceId,
        string environmentMatrixEvidenceId,
        string rehearsalEvidenceId,
        bool isPilotReadinessReady,
        bool isWinUiReadinessReady,
        bool isLineCaptureReady,
        bool lineCaptureEvidenceMatches,
        bool isEnvironmentReady,
        bool environmentEvidenceMatches,
        bool isRehearsalReady,
        bool rehearsalEvidenceMatches,
        bool friendListCompared,
        bool dryRunPlanCompared,
        bool environmentCompared,
        bool actionLogCompared,
        bool noBlockingDifferences,
        bool rollbackReviewed,
        bool operatorConfirmed)
    {
        var source = string.Join(
            "|",
            canCompletePilotComparison ? "complete" : "blocked",
            stopReason ?? string.Empty,
            pilotReadinessEvidenceId ?? string.Empty,
            winUiReadinessEvidenceId ?? string.Empty,
            lineCaptureGateEvidenceId ?? string.Empty,
            environmentMatrixEvidenceId ?? string.Empty,
            rehearsalEvidenceId ?? string.Empty,
            FormatBool(isPilotReadinessReady),
            FormatBool(isWinUiReadinessReady),
            FormatBool(isLineCaptureReady),
            FormatBool(lineCaptureEvidenceMatches),
            FormatBool(isEnvironmentReady),
            FormatBool(environmentEvidenceMatches),
            FormatBool(isRehearsalReady),
            FormatBool(rehearsalEvidenceMatches),
            FormatBool(friendListCompared),
            FormatBool(dryRunPlanCompared),
            FormatBool(environmentCompared),
            FormatBool(actionLogCompared),
            FormatBool(noBlockingDifferences),
            FormatBool(rollbackReviewed),
            FormatBool(operatorConfirmed));
        // The using declaration disposes the hash instance when the method returns.
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        var hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source));
        // Capacity is preset to the final length: the prefix plus 16 hex digits.
        var builder = new System.Text.StringBuilder(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);
        // Only the first 8 of the 32 hash bytes are kept. Each byte becomes two lowercase hex
        // digits, e.g. 10 becomes "0a", and the invariant culture keeps the output the same in
        // every locale.
        for (var index = 0; index < 8; index++)
            builder.Append(hashBytes[index].ToString("x2", CultureInfo.InvariantCulture));

        return builder.ToString();
    }

    /// <summary>
    /// Ordinal, case-sensitive comparison, so "abc" and "ABC" do not match. A blank or null value
    /// on either side counts as a mismatch, so two missing IDs never match.
    /// </summary>
    private static bool EvidenceMatches(string? expectedEvidenceId, string? actualEvidenceId)
    {
        return HasText(expectedEvidenceId)
            && HasText(actualEvidenceId)
            && string.Equals(expectedEvidenceId, actualEvidenceId, StringComparison.Ordinal);
    }

    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Shows "(unknown)" for null, empty or whitespace-only values in the summary and difference
    /// lines.
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }

    /// <summary>
    /// Gives "Yes" or "No" for the readable summary lines. It is kept separate from FormatBool,
    /// which feeds the hash.
    /// </summary>
    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Gives lowercase "true" or "false" for the hash source. Changing this text would change every
    /// evidence ID.
    /// </summary>
    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }
}
