/*
 * Decides whether a production cutover review may be requested by cross-checking a current and a
 * loaded copy of pilot readiness evidence, and a current and a loaded copy of pilot comparison
 * evidence, all taken from the request. Evaluate first computes a readiness or completeness flag
 * for each copy and whether the evidence ids that link the copies agree. It then passes those
 * flags, in a fixed order, to ResolveStopReason: the first failing check names the block, and an
 * empty reason means ready. The same flags drive a readable checklist and a hashed evidence id.
 * The returned evidence always keeps the WinUI Start command unable to execute and real input
 * disabled, and every helper is static, so no state is kept between calls.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Run;

public sealed class RunProductionCutoverReadinessService : IRunProductionCutoverReadinessService
{
    /// <summary>
    /// Prefix of every id CreateEvidenceId returns; its StringBuilder capacity adds 16 for the
    /// eight hash bytes written as two hex digits each.
    /// </summary>
    private const string EvidenceIdPrefix = "run-production-cutover-readiness-";

    public RunProductionCutoverReadinessEvidence Evaluate(RunProductionCutoverReadinessRequest request)
    {
        // Only the request itself is checked for null; any of the four evidence objects may be
        // null and is handled by the null-conditional reads below.
        ArgumentNullException.ThrowIfNull(request);

        RunPilotReadinessEvidence? currentReadiness = request.CurrentPilotReadinessEvidence;
        RunPilotReadinessEvidence? loadedReadiness = request.LoadedPilotReadinessEvidence;
        RunPilotComparisonEvidence? currentComparison = request.CurrentPilotComparisonEvidence;
        RunPilotComparisonEvidence? loadedComparison = request.LoadedPilotComparisonEvidence;

        bool pilotReadinessReady = IsPilotReadinessReady(currentReadiness);
        // A loaded copy counts only when the request says its bundle was loaded, so an object
        // present on the request with the flag false still yields false here.
        bool loadedPilotReadinessReady = request.PilotReadinessBundleLoaded && IsPilotReadinessReady(loadedReadiness);
        bool pilotComparisonComplete = IsPilotComparisonComplete(currentComparison);
        bool loadedPilotComparisonComplete = request.PilotComparisonBundleLoaded && IsPilotComparisonComplete(loadedComparison);
        // Links the readiness id across three hops: current readiness to loaded readiness, loaded
        // readiness to the id the current comparison recorded, and that to the id the loaded
        // comparison recorded. Each hop needs both sides non-blank and ordinally equal, so a null
        // or whitespace id anywhere in the chain makes this false.
        bool pilotReadinessEvidenceMatches =
            EvidenceMatches(currentReadiness?.EvidenceId, loadedReadiness?.EvidenceId) &&
            EvidenceMatches(loadedReadiness?.EvidenceId, currentComparison?.PilotReadinessEvidenceId) &&
            EvidenceMatches(currentComparison?.PilotReadinessEvidenceId, loadedComparison?.PilotReadinessEvidenceId);
        // The comparison's own id is checked only between its current and loaded copy.
        bool pilotComparisonEvidenceMatches =
            EvidenceMatches(currentComparison?.EvidenceId, loadedComparison?.EvidenceId);
        // The line capture gate id must be non-blank and identical in all four objects; for
        // example ids a, a, a, b give false, and a missing object contributes a null id, which
        // also gives false.
        bool lineCaptureEvidenceMatches =
            EvidenceChainMatches(
                currentReadiness?.LineCaptureGateEvidenceId,
                loadedReadiness?.LineCaptureGateEvidenceId,
                currentComparison?.LineCaptureGateEvidenceId,
                loadedComparison?.LineCaptureGateEvidenceId);
        bool environmentEvidenceMatches =
            EvidenceChainMatches(
                currentReadiness?.EnvironmentMatrixEvidenceId,
                loadedReadiness?.EnvironmentMatrixEvidenceId,
                currentComparison?.EnvironmentMatrixEvidenceId,
                loadedComparison?.EnvironmentMatrixEvidenceId);
        // Same four-way rule as the two chains above, applied to the rehearsal id.
        bool rehearsalEvidenceMatches =
            EvidenceChainMatches(
                currentReadiness?.RehearsalEvidenceId,
                loadedReadiness?.RehearsalEvidenceId,
                currentComparison?.RehearsalEvidenceId,
                loadedComparison?.RehearsalEvidenceId);
        // Argument order mirrors the order of checks in ResolveStopReason; only the first failure
        // becomes the reason, so later flags that also fail are not named.
        string stopReason = ResolveStopReason(
            currentReadiness,
            pilotReadinessReady,
            loadedReadiness,
            request.PilotReadinessBundleLoaded,
            loadedPilotReadinessReady,
            pilotReadinessEvidenceMatches,
            currentComparison,
            pilotComparisonComplete,
            loadedComparison,
            request.PilotComparisonBundleLoaded,
            loadedPilotComparisonComplete,
            pilotComparisonEvidenceMatches,
            lineCaptureEvidenceMatches,
            environmentEvidenceMatches,
            rehearsalEvidenceMatches,
            request.PilotReadinessBundleReviewed,
            request.PilotComparisonBundleReviewed,
            request.ProductionRollbackReviewed,
            request.OperatorConfirmed);
        // Ready exactly when ResolveStopReason returned the empty string, which happens only after
        // every check and confirmation passed.
        bool canRequestProductionCutoverReview = string.IsNullOrWhiteSpace(stopReason);
        // The checklist is built whatever the outcome, so a blocked result still shows every flag
        // rather than only the first failure.
        IReadOnlyList<string> checklistLines = BuildChecklistLines(
            canRequestProductionCutoverReview,
            currentReadiness,
            loadedReadiness,
            currentComparison,
            loadedComparison,
            request,
            pilotReadinessReady,
            loadedPilotReadinessReady,
            pilotComparisonComplete,
            loadedPilotComparisonComplete,
            pilotReadinessEvidenceMatches,
            pilotComparisonEvidenceMatches,
            lineCaptureEvidenceMatches,
            environmentEvidenceMatches,
            rehearsalEvidenceMatches,
            stopReason);
        // Hashes the outcome, the stop reason, the four own ids, the four linked ids and every
        // flag, with null ids turned into empty strings. Identical inputs therefore give an
        // identical id. The linked ids are taken from the current comparison only, so a difference
        // confined to the readiness copies reaches the id through the match flags, not through the
        // ids themselves.
        string evidenceId = CreateEvidenceId(
            canRequestProductionCutoverReview,
            stopReason,
            currentReadiness?.EvidenceId ?? string.Empty,
            loadedReadiness?.EvidenceId ?? string.Empty,
            currentComparison?.EvidenceId ?? string.Empty,
            loadedComparison?.EvidenceId ?? string.Empty,
            currentComparison?.PilotReadinessEvidenceId ?? string.Empty,
            currentComparison?.LineCaptureGateEvidenceId ?? string.Empty,
            currentComparison?.EnvironmentMatrixEvidenceId ?? string.Empty,
            currentComparison?.RehearsalEvidenceId ?? string.Empty,
            pilotReadinessReady,
            loadedPilotReadinessReady,
            pilotComparisonComplete,
            loadedPilotComparisonComplete,
            pilotReadinessEvidenceMatches,
            pilotComparisonEvidenceMatches,
            lineCaptureEvidenceMatches,
            environmentEvidenceMatches,
            rehearsalEvidenceMatches,
            request.PilotReadinessBundleReviewed,
            request.PilotComparisonBundleReviewed,
            request.ProductionRollbackReviewed,
            request.OperatorConfirmed);
        // The blocked message embeds the raw stop-reason code followed by a period.
        string message = canRequestProductionCutoverReview
            ? "Production cutover readiness review is complete. WinUI Start remains disabled until guarded adapter enablement and final production switch approval are archived."
            : "Production cutover readiness review is blocked: " + stopReason + ".";

        // The two WinUI values are constants, so even a ready result never enables Start or real
        // input. The three linked ids reported here prefer the current comparison and fall back to
        // the loaded readiness copy, then to empty.
        return new RunProductionCutoverReadinessEvidence(
            canRequestProductionCutoverReview: canRequestProductionCutoverReview,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            pilotReadinessBundleLoaded: request.PilotReadinessBundleLoaded,
            pilotComparisonBundleLoaded: request.PilotComparisonBundleLoaded,
            pilotReadinessReady: pilotReadinessReady,
            loadedPilotReadinessReady: loadedPilotReadinessReady,
            pilotComparisonComplete: pilotComparisonComplete,
            loadedPilotComparisonComplete: loadedPilotComparisonComplete,
            pilotReadinessEvidenceMatches: pilotReadinessEvidenceMatches,
            pilotComparisonEvidenceMatches: pilotComparisonEvidenceMatches,
            lineCaptureEvidenceMatches: lineCaptureEvidenceMatches,
            environmentEvidenceMatches: environmentEvidenceMatches,
            rehearsalEvidenceMatches: rehearsalEvidenceMatches,
            pilotReadinessBundleReviewed: request.PilotReadinessBundleReviewed,
            pilotComparisonBundleReviewed: request.PilotComparisonBundleReviewed,
            productionRollbackReviewed: request.ProductionRollbackReviewed,
            operatorConfirmed: request.OperatorConfirmed,
            pilotReadinessEvidenceId: currentReadiness?.EvidenceId ?? string.Empty,
            loadedPilotReadinessEvidenceId: loadedReadiness?.EvidenceId ?? string.Empty,
            pilotComparisonEvidenceId: currentComparison?.EvidenceId ?? string.Empty,
            loadedPilotComparisonEvidenceId: loadedComparison?.EvidenceId ?? string.Empty,
            lineCaptureGateEvidenceId: currentComparison?.LineCaptureGateEvidenceId ?? loadedReadiness?.LineCaptureGateEvidenceId ?? string.Empty,
            environmentMatrixEvidenceId: currentComparison?.EnvironmentMatrixEvidenceId ?? loadedReadiness?.EnvironmentMatrixEvidenceId ?? string.Empty,
            rehearsalEvidenceId: currentComparison?.RehearsalEvidenceId ?? loadedReadiness?.RehearsalEvidenceId ?? string.Empty,
            checklistLines: checklistLines,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason);
    }

    /// <summary>
    /// Checks run in a fixed order: current readiness, loaded readiness bundle, current comparison,
    /// loaded comparison bundle, then the five id matches, then the two bundle reviews, rollback
    /// review and operator confirmation. Each failure has its own reason code, and the method
    /// returns empty only after all of them pass. Presence checks precede readiness checks so that
    /// a null object reports missing rather than blocked.
    /// </summary>
    private static string ResolveStopReason(
        RunPilotReadinessEvidence? currentReadiness,
        bool pilotReadinessReady,
        RunPilotReadinessEvidence? loadedReadiness,
        bool pilotReadinessBundleLoaded,
        bool loadedPilotReadinessReady,
        bool pilotReadinessEvidenceMatches,
        RunPilotComparisonEvidence? currentComparison,
        bool pilotComparisonComplete,
        RunPilotComparisonEvidence? loadedComparison,
        bool pilotComparisonBundleLoaded,
        bool loadedPilotComparisonComplete,
        bool pilotComparisonEvidenceMatches,
        bool lineCaptureEvidenceMatches,
        bool environmentEvidenceMatches,
        bool rehearsalEvidenceMatches,
        bool pilotReadinessBundleReviewed,
        bool pilotComparisonBundleReviewed,
        bool productionRollbackReviewed,
        bool operatorConfirmed)
    {
        // A null current readiness also makes pilotReadinessReady false, so this check has to come
        // first for the missing code to be reported instead of blocked.
        if (currentReadiness is null)
        {
            return "run-production-cutover-readiness-pilot-readiness-missing";
        }

        if (!pilotReadinessReady)
        {
            return "run-production-cutover-readiness-pilot-readiness-blocked";
        }

        // Either a false loaded flag or a null loaded object counts as a missing bundle; a loaded
        // object whose flag is false is reported here, not as blocked.
        if (!pilotReadinessBundleLoaded || loadedReadiness is null)
        {
            return "run-production-cutover-readiness-pilot-readiness-bundle-missing";
        }

        if (!loadedPilotReadinessReady)
        {
            return "run-production-cutover-readiness-pilot-readiness-bundle-blocked";
        }

        if (currentComparison is null)
        {
            return "run-production-cutover-readiness-pilot-comparison-missing";
        }

        if (!pilotComparisonComplete)
        {
            return "run-production-cutover-readiness-pilot-comparison-blocked";
        }

        if (!pilotComparisonBundleLoaded || loadedComparison is null)
        {
            return "run-production-cutover-readiness-pilot-comparison-bundle-missing";
        }

        if (!loadedPilotComparisonComplete)
        {
            return "run-production-cutover-readiness-pilot-comparison-bundle-blocked";
        }

        // Id mismatches are reached only once all four objects are present and ready, so a
        // mismatch reason never hides a missing or blocked object.
        if (!pilotReadinessEvidenceMatches)
        {
            return "run-production-cutover-readiness-pilot-readiness-evidence-mismatch";
        }

        if (!pilotComparisonEvidenceMatches)
        {
            return "run-production-cutover-readiness-pilot-comparison-evidence-mismatch";
        }

        if (!lineCaptureEvidenceMatches)
        {
            return "run-production-cutover-readiness-line-capture-evidence-mismatch";
        }

        if (!environmentEvidenceMatches)
        {
            return "run-production-cutover-readiness-environment-evidence-mismatch";
        }

        if (!rehearsalEvidenceMatches)
        {
            return "run-production-cutover-readiness-rehearsal-evidence-mismatch";
        }

        // The human review and confirmation steps are checked last, after all evidence agrees.
        if (!pilotReadinessBundleReviewed)
        {
            return "run-production-cutover-readiness-readiness-bundle-review-missing";
        }

        if (!pilotComparisonBundleReviewed)
        {
            return "run-production-cutover-readiness-comparison-bundle-review-missing";
        }

        if (!productionRollbackReviewed)
        {
            return "run-production-cutover-readiness-rollback-review-missing";
        }

        // An empty string, not null, signals success; Evaluate tests it with IsNullOrWhiteSpace.
        return operatorConfirmed
            ? string.Empty
            : "run-production-cutover-readiness-operator-confirmation-missing";
    }

    /// <summary>
    /// Readiness counts only when the evidence allows pilot review, keeps Start unable to execute
    /// and real input disabled, has input cutover approved and all three gates ready, marks itself
    /// rehearsal-only with no real input sent, and carries non-blank ids for itself and the three
    /// linked gates. Null evidence, or any single flag with the other value, yields false.
    /// </summary>
    private static bool IsPilotReadinessReady(RunPilotReadinessEvidence? evidence)
    {
        return evidence is not null
            && evidence.CanEnterPilotReview
            && !evidence.WinUiStartCommandCanExecute
            && evidence.WinUiRealInputMustRemainDisabled
            && evidence.InputCutoverApproved
            && evidence.LineCaptureGateReady
            && evidence.EnvironmentMatrixReady
            && evidence.RehearsalReady
            && evidence.RehearsalOnly
            && !evidence.RealInputSent
            && HasText(evidence.EvidenceId)
            && HasText(evidence.LineCaptureGateEvidenceId)
            && HasText(evidence.EnvironmentMatrixEvidenceId)
            && HasText(evidence.RehearsalEvidenceId);
    }

    /// <summary>
    /// Completeness needs a finished comparison that does not itself request production cutover and
    /// still requires a future switch. Start and real input must stay off, every readiness and
    /// match flag must be set, and all four comparisons must be done with no blocking differences.
    /// Rollback review and operator confirmation are also required, along with non-blank ids for
    /// itself and the four ids it links to.
    /// </summary>
    private static bool IsPilotComparisonComplete(RunPilotComparisonEvidence? evidence)
    {
        return evidence is not null
            && evidence.CanCompletePilotComparison
            && !evidence.CanRequestProductionCutover
            && evidence.RequiresFutureProductionCutoverSwitch
            && !evidence.WinUiStartCommandCanExecute
            && evidence.WinUiRealInputMustRemainDisabled
            && evidence.PilotReadinessReady
            && evidence.WinUiReadinessReady
            && evidence.LineCaptureReady
            && evidence.LineCaptureEvidenceMatches
            && evidence.EnvironmentReady
            && evidence.EnvironmentEvidenceMatches
            && evidence.RehearsalReady
            && evidence.RehearsalEvidenceMatches
            && evidence.FriendListCompared
            && evidence.DryRunPlanCompared
            && evidence.EnvironmentCompared
            && evidence.ActionLogCompared
            && evidence.NoBlockingDifferences
            && evidence.RollbackReviewed
            && evidence.OperatorConfirmed
            && HasText(evidence.EvidenceId)
            && HasText(evidence.PilotReadinessEvidenceId)
            && HasText(evidence.LineCaptureGateEvidenceId)
            && HasText(evidence.EnvironmentMatrixEvidenceId)
            && HasText(evidence.RehearsalEvidenceId);
    }

    /// <summary>
    /// True only for a non-empty list of non-blank ids that all equal the first one ordinally; the
    /// blank check runs first, so one blank entry fails the chain even when the rest agree.
    /// </summary>
    private static bool EvidenceChainMatches(params string?[] evidenceIds)
    {
        if (evidenceIds.Length == 0 || evidenceIds.Any(id => !HasText(id)))
        {
            return false;
        }

        // After the blank check the first entry is non-null, so this fallback only satisfies the
        // non-nullable type.
        string first = evidenceIds[0] ?? string.Empty;
        return evidenceIds.All(id => EvidenceMatches(first, id));
    }

    /// <summary>
    /// Two blank values never match each other, so missing ids can never satisfy a comparison; the
    /// comparison is case-sensitive, so "Abc" and "abc" differ.
    /// </summary>
    private static bool EvidenceMatches(string? expected, string? actual)
    {
        return HasText(expected) && HasText(actual) && string.Equals(expected, actual, StringComparison.Ordinal);
    }

    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Returns nineteen lines in a fixed order. The Start and real-input lines are constant text,
    /// and the last line shows (unknown) in the ready case because the stop reason is then empty.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        bool canRequestProductionCutoverReview,
        RunPilotReadinessEvidence? currentReadiness,
        RunPilotReadinessEvidence? loadedReadiness,
        RunPilotComparisonEvidence? currentComparison,
        RunPilotComparisonEvidence? loadedComparison,
        RunProductionCutoverReadinessRequest request,
        bool pilotReadinessReady,
        bool loadedPilotReadinessReady,
        bool pilotComparisonComplete,
        bool loadedPilotComparisonComplete,
        bool pilotReadinessEvidenceMatches,
        bool pilotComparisonEvidenceMatches,
        bool lineCaptureEvidenceMatches,
        bool environmentEvidenceMatches,
        bool rehearsalEvidenceMatches,
        string stopReason)
    {
        return
        [
            "Production cutover review: " + (canRequestProductionCutoverReview ? "Ready" : "Blocked"),
            $"Current pilot readiness: {FormatBoolean(pilotReadinessReady)} ({FormatUnknown(currentReadiness?.EvidenceId)})",
            $"Loaded pilot readiness bundle: {FormatBoolean(request.PilotReadinessBundleLoaded)} ({FormatUnknown(loadedReadiness?.EvidenceId)})",
            "Loaded pilot readiness ready: " + FormatBoolean(loadedPilotReadinessReady),
            $"Current pilot comparison: {FormatBoolean(pilotComparisonComplete)} ({FormatUnknown(currentComparison?.EvidenceId)})",
            $"Loaded pilot comparison bundle: {FormatBoolean(request.PilotComparisonBundleLoaded)} ({FormatUnknown(loadedComparison?.EvidenceId)})",
            "Loaded pilot comparison complete: " + FormatBoolean(loadedPilotComparisonComplete),
            "Pilot readiness evidence match: " + FormatBoolean(pilotReadinessEvidenceMatches),
            "Pilot comparison evidence match: " + FormatBoolean(pilotComparisonEvidenceMatches),
            "LINE capture evidence match: " + FormatBoolean(lineCaptureEvidenceMatches),
            "Environment evidence match: " + FormatBoolean(environmentEvidenceMatches),
            "Rehearsal evidence match: " + FormatBoolean(rehearsalEvidenceMatches),
            "Pilot readiness bundle reviewed: " + FormatBoolean(request.PilotReadinessBundleReviewed),
            "Pilot comparison bundle reviewed: " + FormatBoolean(request.PilotComparisonBundleReviewed),
            "Production rollback reviewed: " + FormatBoolean(request.ProductionRollbackReviewed),
            "Operator confirmed: " + FormatBoolean(request.OperatorConfirmed),
            "Start command: Disabled",
            "Real input: Disabled",
            "Stop reason: " + FormatUnknown(stopReason),
        ];
    }

    /// <summary>
    /// Joins each value's invariant-culture string form with "|", hashes the UTF-8 bytes with
    /// SHA-256, and keeps the first 8 of the 32 hash bytes as 16 lowercase hex digits after the
    /// prefix. Booleans render as True or False, so argument order is part of the id: swapping two
    /// flags changes it.
    /// </summary>
    private static string CreateEvidenceId(params object[] values)
    {
        string source = string.Join(
            "|",
            values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty));
        byte[] bytes = Encoding.UTF8.GetBytes(source);
        byte[] hash = SHA256.HashData(bytes);
        StringBuilder builder = new(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);

        // Format "x2" pads each byte to two digits, so byte 0x0a becomes "0a" and the suffix is
        // always exactly 16 characters.
        for (int index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Blank values, including the empty stop reason of a ready result, are shown as (unknown).
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}
