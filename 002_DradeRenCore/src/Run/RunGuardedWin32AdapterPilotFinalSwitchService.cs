/*
 * Turns a final-switch request into evidence. Evaluate checks the pilot contract, picks the first
 * failing condition as the stop reason and builds a checklist. It then derives an evidence ID from
 * a payload of the contract ID and stop reason, the outcome, the local stop reason and every
 * checklist line. The pilot-enabled flag, the start-command flag and the three lock requirements
 * are written as constants, while the actual lock values and review flags come from the request.
 * The class keeps no state between calls.
 */
using System.Globalization;

namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotFinalSwitchService : IRunGuardedWin32AdapterPilotFinalSwitchService
{
    private const string EvidenceIdPrefix = "run-guarded-win32-adapter-pilot-final-switch-";

    public RunGuardedWin32AdapterPilotFinalSwitchEvidence Evaluate(
        RunGuardedWin32AdapterPilotFinalSwitchRequest request)
    {
        // Only the request itself is required. Its contract evidence may still be null at run time
        // and is reached through null-conditional operators below.
        ArgumentNullException.ThrowIfNull(request);

        var pilotContract = request.PilotContractEvidence;
        var pilotContractReady = HasReadyPilotContract(pilotContract);
        var stopReason = ResolveStopReason(request, pilotContract, pilotContractReady);
        // Ready means a blank stop reason, which ResolveStopReason returns only after every check
        // passed.
        var canRequest = string.IsNullOrWhiteSpace(stopReason);
        var checklistLines = BuildChecklistLines(request, pilotContract, pilotContractReady, canRequest, stopReason);
        // The checklist must be built before the ID because its lines are part of the ID payload.
        var evidenceId = CreateEvidenceId(
            pilotContract?.EvidenceId,
            pilotContract?.StopReason,
            canRequest,
            stopReason,
            checklistLines);

        var message = canRequest
            ? "Guarded Win32 adapter pilot final switch can be reviewed. The pilot remains disabled until final switch approval, rollback evidence, and operator confirmation are archived."
            : $"Guarded Win32 adapter pilot final switch is blocked: {stopReason}.";

        // Positional and named arguments are mixed here. The implemented flag takes the request's
        // implementation-review flag, and the approved flag takes its approval flag.
        return new RunGuardedWin32AdapterPilotFinalSwitchEvidence(
            canRequest,
            finalSwitchReviewOnly: true,
            request.FinalSwitchImplementationReviewed,
            request.FinalSwitchApprovalRecorded,
            pilotEnabled: false,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            guardedWin32AdapterMustRemainDisabled: true,
            productionCutoverMustRemainDisabled: true,
            realInputDisabled: request.RealInputDisabled,
            guardedWin32AdapterDisabled: request.GuardedWin32AdapterDisabled,
            productionCutoverDisabled: request.ProductionCutoverDisabled,
            pilotContractReady,
            request.RollbackPlanArchived,
            request.OperatorConfirmationArchived,
            pilotContract?.EvidenceId ?? string.Empty,
            pilotContract?.StopReason ?? string.Empty,
            checklistLines,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Checks contract presence and readiness first, then the three safety locks, then
    /// implementation review, approval, rollback archive and operator confirmation. For example, a
    /// request with real input enabled and no approval reports "real-input-open"; the approval gap
    /// appears only once that lock is closed.
    /// </summary>
    private static string ResolveStopReason(
        RunGuardedWin32AdapterPilotFinalSwitchRequest request,
        RunGuardedWin32AdapterPilotContractEvidence? pilotContract,
        bool pilotContractReady)
    {
        if (pilotContract is null)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-contract-missing";
        }

        if (!pilotContractReady)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-contract-blocked";
        }

        if (!request.RealInputDisabled)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-real-input-open";
        }

        if (!request.GuardedWin32AdapterDisabled)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-adapter-open";
        }

        if (!request.ProductionCutoverDisabled)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-production-cutover-open";
        }

        if (!request.FinalSwitchImplementationReviewed)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-implementation-review-missing";
        }

        if (!request.FinalSwitchApprovalRecorded)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-approval-missing";
        }

        if (!request.RollbackPlanArchived)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-rollback-archive-missing";
        }

        if (!request.OperatorConfirmationArchived)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-operator-confirmation-missing";
        }

        return string.Empty;
    }

    /// <summary>
    /// Same acceptance rules as in the enablement review status service. A contract that carries
    /// any stop reason, or lacks an evidence ID, is blocked.
    /// </summary>
    private static bool HasReadyPilotContract(
        RunGuardedWin32AdapterPilotContractEvidence? pilotContract)
    {
        return pilotContract is not null &&
               pilotContract.CanRequestPilotContractReview &&
               pilotContract.PilotContractReviewOnly &&
               pilotContract.PilotEnabled == false &&
               pilotContract.WinUiStartCommandCanExecute == false &&
               pilotContract.WinUiRealInputMustRemainDisabled &&
               pilotContract.GuardedWin32AdapterMustRemainDisabled &&
               pilotContract.ProductionCutoverMustRemainDisabled &&
               HasText(pilotContract.EvidenceId) &&
               string.IsNullOrWhiteSpace(pilotContract.StopReason);
    }

    /// <summary>
    /// Produces 15 lines. The review-only, pilot and start-command lines are fixed text that
    /// matches the constants Evaluate writes into the evidence. A blank stop reason shows as
    /// "(none)".
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        RunGuardedWin32AdapterPilotFinalSwitchRequest request,
        RunGuardedWin32AdapterPilotContractEvidence? pilotContract,
        bool pilotContractReady,
        bool canRequest,
        string stopReason)
    {
        return
        [
            $"Guarded Win32 adapter pilot final switch: {(canRequest ? "Ready" : "Blocked")}",
            "Final switch review only: Yes",
            $"Final switch implemented: {(request.FinalSwitchImplementationReviewed ? "Yes" : "No")}",
            $"Final switch approval: {(request.FinalSwitchApprovalRecorded ? "Ready" : "Blocked")}",
            "Guarded adapter pilot: Disabled",
            "Start command: Disabled",
            $"Real input: {(request.RealInputDisabled ? "Disabled" : "Enabled")}",
            $"Guarded Win32 adapter: {(request.GuardedWin32AdapterDisabled ? "Disabled" : "Enabled")}",
            $"Production cutover: {(request.ProductionCutoverDisabled ? "Disabled" : "Enabled")}",
            $"Pilot contract: {(pilotContractReady ? "Ready" : "Blocked")}",
            $"Pilot contract evidence ID: {FormatUnknown(pilotContract?.EvidenceId ?? string.Empty)}",
            $"Pilot contract stop reason: {FormatUnknown(pilotContract?.StopReason ?? string.Empty)}",
            $"Rollback archive: {(request.RollbackPlanArchived ? "Ready" : "Missing")}",
            $"Operator confirmation archive: {(request.OperatorConfirmationArchived ? "Ready" : "Missing")}",
            $"Stop reason: {(string.IsNullOrWhiteSpace(stopReason) ? "(none)" : stopReason)}"
        ];
    }

    /// <summary>
    /// Joins five fields with "|" after joining the checklist with ";". Null strings become empty,
    /// and the flag renders as "True" or "False" under the invariant culture, so the payload does
    /// not vary with thread culture. For a ready result the payload begins "&lt;contract
    /// id&gt;||True||Guarded Win32 adapter pilot final switch: Ready;...".
    /// </summary>
    private static string CreateEvidenceId(
        string? pilotContractEvidenceId,
        string? pilotContractStopReason,
        bool canRequest,
        string stopReason,
        IReadOnlyList<string> checklistLines)
    {
        var payload = string.Join(
            "|",
            pilotContractEvidenceId ?? string.Empty,
            pilotContractStopReason ?? string.Empty,
            canRequest.ToString(CultureInfo.InvariantCulture),
            stopReason ?? string.Empty,
            string.Join(";", checklistLines));

        return RunEvidenceIdHash.Create(EvidenceIdPrefix, payload, 12);
    }

    private static bool HasText(string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Blank or whitespace-only text becomes "(unknown)" in the contract lines of the checklist.
    /// </summary>
    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}
