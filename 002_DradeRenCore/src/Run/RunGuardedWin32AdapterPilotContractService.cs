/*
 * Decides whether the guarded Win32 adapter pilot contract may go to review. It works from a
 * preflight evidence record plus the caller's gate and review flags, and returns an evidence
 * record that reports the decision. Evaluate first rates the preflight, then walks an ordered list
 * of stop checks. It builds checklist lines from the same inputs and hashes everything into an
 * evidence ID, so the ID changes whenever any reported line changes. The returned record always
 * marks the pilot and start command as off and requires real input, adapter and cutover to stay
 * disabled; only the review permission and the echoed inputs vary.
 */
using System.Globalization;

namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotContractService : IRunGuardedWin32AdapterPilotContractService
{
    /// <summary>
    /// Prefix for evidence IDs from this service; the enablement review service uses a different
    /// prefix.
    /// </summary>
    private const string EvidenceIdPrefix = "run-guarded-win32-adapter-pilot-contract-";

    public RunGuardedWin32AdapterPilotContractEvidence Evaluate(
        RunGuardedWin32AdapterPilotContractRequest request)
    {
        // A null request throws at once. A null PreflightEvidence inside it is not an error: it
        // becomes the "preflight-missing" stop reason.
        ArgumentNullException.ThrowIfNull(request);

        var preflight = request.PreflightEvidence;
        var preflightReady = HasReadyPreflight(preflight);
        // The stop reason is the single source of the decision: an empty or whitespace result
        // means review may be requested, and any text means blocked.
        var stopReason = ResolveStopReason(request, preflight, preflightReady);
        var canRequest = string.IsNullOrWhiteSpace(stopReason);
        var checklistLines = BuildChecklistLines(
            request,
            preflight,
            preflightReady,
            canRequest,
            stopReason);
        // Built after the checklist because the checklist lines are part of the hashed
        // fingerprint.
        var evidenceId = CreateEvidenceId(
            preflight?.EvidenceId,
            preflight?.StopReason,
            canRequest,
            stopReason,
            checklistLines);
        // Example: with everything ready except RealInputDisabled false, the message reads
        // "Guarded Win32 adapter pilot contract is blocked:
        // run-guarded-win32-adapter-pilot-contract-real-input-open." including the trailing
        // period.
        var message = canRequest
            ? "Guarded Win32 adapter pilot contract can be reviewed. The pilot, real input, guarded adapter, and production cutover remain disabled until final enablement approval is archived."
            : $"Guarded Win32 adapter pilot contract is blocked: {stopReason}.";

        // The pilot and must-remain flags are constants here, while the observed Disabled flags
        // echo the request, so a reader sees an open switch next to the reason that blocked it.
        // Null preflight fields are reported as empty strings.
        return new RunGuardedWin32AdapterPilotContractEvidence(
            canRequestPilotContractReview: canRequest,
            pilotContractReviewOnly: true,
            pilotEnabled: false,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            guardedWin32AdapterMustRemainDisabled: true,
            productionCutoverMustRemainDisabled: true,
            realInputDisabled: request.RealInputDisabled,
            guardedWin32AdapterDisabled: request.GuardedWin32AdapterDisabled,
            productionCutoverDisabled: request.ProductionCutoverDisabled,
            preflightReady: preflightReady,
            gate2OperatorEvidenceReady: request.Gate2OperatorEvidenceReady,
            gate8FormalCutoverReady: request.Gate8FormalCutoverReady,
            gate8ApprovalReady: request.Gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived: request.Gate8FinalReviewerSignoffArchived,
            pilotImplementationReviewed: request.PilotImplementationReviewed,
            rollbackPlanReviewed: request.RollbackPlanReviewed,
            operatorConfirmationRecorded: request.OperatorConfirmationRecorded,
            preflightEvidenceId: preflight?.EvidenceId ?? string.Empty,
            preflightStopReason: preflight?.StopReason ?? string.Empty,
            checklistLines: checklistLines,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason);
    }

    /// <summary>
    /// Returns the first failing check in a fixed order: preflight present, preflight ready, the
    /// three disabled switches, Gate 2, Gate 8 readiness, approval and final sign-off, then pilot
    /// review, rollback review and operator confirmation. Only one reason is reported even when
    /// several checks fail; a missing preflight with real input open yields only
    /// "preflight-missing". Returns the empty string when all pass.
    /// </summary>
    private static string ResolveStopReason(
        RunGuardedWin32AdapterPilotContractRequest request,
        RunGuardedWin32AdapterPreflightEvidence? preflight,
        bool preflightReady)
    {
        // Checked before preflightReady so that a missing record and a present but unready record
        // give different reasons.
        if (preflight is null)
        {
            return "run-guarded-win32-adapter-pilot-contract-preflight-missing";
        }

        if (!preflightReady)
        {
            return "run-guarded-win32-adapter-pilot-contract-preflight-blocked";
        }

        if (!request.RealInputDisabled)
        {
            return "run-guarded-win32-adapter-pilot-contract-real-input-open";
        }

        if (!request.GuardedWin32AdapterDisabled)
        {
            return "run-guarded-win32-adapter-pilot-contract-adapter-open";
        }

        if (!request.ProductionCutoverDisabled)
        {
            return "run-guarded-win32-adapter-pilot-contract-production-cutover-open";
        }

        if (!request.Gate2OperatorEvidenceReady)
        {
            return "run-guarded-win32-adapter-pilot-contract-gate2-operator-evidence-missing";
        }

        if (!request.Gate8FormalCutoverReady)
        {
            return "run-guarded-win32-adapter-pilot-contract-gate8-formal-cutover-missing";
        }

        if (!request.Gate8ApprovalReady)
        {
            return "run-guarded-win32-adapter-pilot-contract-gate8-approval-missing";
        }

        if (!request.Gate8FinalReviewerSignoffArchived)
        {
            return "run-guarded-win32-adapter-pilot-contract-final-signoff-missing";
        }

        if (!request.PilotImplementationReviewed)
        {
            return "run-guarded-win32-adapter-pilot-contract-pilot-implementation-review-missing";
        }

        if (!request.RollbackPlanReviewed)
        {
            return "run-guarded-win32-adapter-pilot-contract-rollback-plan-review-missing";
        }

        if (!request.OperatorConfirmationRecorded)
        {
            return "run-guarded-win32-adapter-pilot-contract-operator-confirmation-missing";
        }

        return string.Empty;
    }

    /// <summary>
    /// A preflight counts as ready only when it allows the guarded pilot request and keeps the
    /// WinUI start command non-executable. It must also still require real input and the adapter to
    /// stay disabled, carry a non-blank evidence ID and have a blank stop reason.
    /// </summary>
    private static bool HasReadyPreflight(
        RunGuardedWin32AdapterPreflightEvidence? preflight)
    {
        return preflight is not null &&
               preflight.CanRequestGuardedAdapterPilot &&
               !preflight.WinUiStartCommandCanExecute &&
               preflight.WinUiRealInputMustRemainDisabled &&
               preflight.GuardedWin32AdapterMustRemainDisabled &&
               HasText(preflight.EvidenceId) &&
               string.IsNullOrWhiteSpace(preflight.StopReason);
    }

    /// <summary>
    /// Produces 18 lines in fixed order. Booleans become words ("Ready"/"Blocked",
    /// "Disabled"/"Enabled", "Yes"/"No"), blank preflight text becomes "(unknown)" and a blank stop
    /// reason becomes "(none)". Changing any wording also changes the evidence ID, because the
    /// lines feed the fingerprint.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        RunGuardedWin32AdapterPilotContractRequest request,
        RunGuardedWin32AdapterPreflightEvidence? preflight,
        bool preflightReady,
        bool canRequest,
        string stopReason)
    {
        return new[]
        {
            $"Guarded Win32 adapter pilot contract: {(canRequest ? "Ready" : "Blocked")}",
            "Pilot contract review only: Yes",
            "Guarded adapter pilot: Disabled",
            "Start command: Disabled",
            $"Real input: {(request.RealInputDisabled ? "Disabled" : "Enabled")}",
            $"Guarded Win32 adapter: {(request.GuardedWin32AdapterDisabled ? "Disabled" : "Enabled")}",
            $"Production cutover: {(request.ProductionCutoverDisabled ? "Disabled" : "Enabled")}",
            $"Preflight evidence: {(preflightReady ? "Ready" : "Blocked")}",
            $"Preflight evidence ID: {FormatUnknown(preflight?.EvidenceId ?? string.Empty)}",
            $"Preflight stop reason: {FormatUnknown(preflight?.StopReason ?? string.Empty)}",
            $"Gate 2 operator evidence: {(request.Gate2OperatorEvidenceReady ? "Ready" : "Blocked")}",
            $"Gate 8 formal cutover readiness: {(request.Gate8FormalCutoverReady ? "Ready" : "Blocked")}",
            $"Gate 8 approval: {(request.Gate8ApprovalReady ? "Ready" : "Blocked")}",
            $"Gate 8 final reviewer sign-off: {(request.Gate8FinalReviewerSignoffArchived ? "Archived" : "Missing")}",
            $"Pilot implementation reviewed: {FormatYesNo(request.PilotImplementationReviewed)}",
            $"Rollback plan reviewed: {FormatYesNo(request.RollbackPlanReviewed)}",
            $"Operator confirmation recorded: {FormatYesNo(request.OperatorConfirmationRecorded)}",
            $"Stop reason: {(string.IsNullOrWhiteSpace(stopReason) ? "(none)" : stopReason)}"
        };
    }

    /// <summary>
    /// Joins the preflight ID, the preflight stop reason, "True" or "False" from the
    /// invariant-culture bool, the stop reason and the ";"-joined checklist, with "|" between them.
    /// It then passes the prefix, that fingerprint and 12 to RunEvidenceIdHash.Create. Identical
    /// inputs give an identical fingerprint, and null preflight values become empty segments.
    /// </summary>
    private static string CreateEvidenceId(
        string? preflightEvidenceId,
        string? preflightStopReason,
        bool canRequest,
        string stopReason,
        IReadOnlyList<string> checklistLines)
    {
        var fingerprint = string.Join("|",
            [
                preflightEvidenceId ?? string.Empty,
                preflightStopReason ?? string.Empty,
                canRequest.ToString(CultureInfo.InvariantCulture),
                stopReason ?? string.Empty,
                string.Join(";", checklistLines)
            ]);

        return RunEvidenceIdHash.Create(EvidenceIdPrefix, fingerprint, 12);
    }

    private static string FormatYesNo(bool value)
    {
        return value ? "Yes" : "No";
    }

    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Whitespace-only values count as absent too, so "  " is shown as "(unknown)".
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }

}
