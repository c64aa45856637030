/*
 * Builds a read-only enablement review status for the guarded Win32 adapter pilot from four
 * optional evidence records: pilot contract, pilot final switch, real execution switch and real
 * execution result. BuildStatus turns the records into readiness and safety-lock flags.
 * ResolveStopReason walks those flags in a fixed order and returns the first blocker, or an empty
 * string. That empty string is what lets a request go ahead. BuildChecklistLines renders the same
 * flags as text, and every value is bundled into one status record. The only shared state is the
 * StatusSource constant.
 */
namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotEnablementReviewStatusService :
    IRunGuardedWin32AdapterPilotEnablementReviewStatusService
{
    /// <summary>
    /// Reported both as a status field and as a checklist line, so the two always show the same
    /// text.
    /// </summary>
    private const string StatusSource = "Pilot final switch evidence and guarded safety locks";

    /// <summary>
    /// Any argument may be null; a null record never throws here and is reported as a
    /// missing-evidence stop reason.
    /// </summary>
    public RunGuardedWin32AdapterPilotEnablementReviewStatus BuildStatus(
        RunGuardedWin32AdapterPilotContractEvidence? pilotContractEvidence,
        RunGuardedWin32AdapterPilotFinalSwitchEvidence? pilotFinalSwitchEvidence,
        RunRealExecutionSwitchEvidence? realExecutionSwitchEvidence,
        RunRealExecutionResult? realExecutionResult)
    {
        var pilotContractReady = HasReadyPilotContract(pilotContractEvidence);
        var pilotFinalSwitchReady = HasReadyPilotFinalSwitch(pilotFinalSwitchEvidence);
        // Comparing with == true maps a null record to false, so a missing final switch record
        // reads as not implemented, not approved and not archived.
        var finalEnablementSwitchImplemented = pilotFinalSwitchEvidence?.FinalSwitchImplemented == true;
        var finalEnablementSwitchApproved = pilotFinalSwitchEvidence?.FinalSwitchApproved == true;
        var rollbackPlanArchived = pilotFinalSwitchEvidence?.RollbackPlanArchived == true;
        var operatorConfirmationArchived = pilotFinalSwitchEvidence?.OperatorConfirmationArchived == true;
        // Real input counts as disabled only when all three flags are explicitly false; with a
        // null record, ?.X == false evaluates to false, so missing evidence reads as open here,
        // while ResolveStopReason reports the missing record first.
        var realInputDisabled = realExecutionSwitchEvidence?.WinUiStartCommandCanExecute == false &&
                                realExecutionResult?.CanSendRealInput == false &&
                                realExecutionResult?.RealInputSent == false;
        // The && short-circuit means the plain member accesses after the ?. check only run when
        // the contract record is non-null; the adapter counts as disabled only if it must stay
        // disabled, is disabled, and the pilot is off.
        var guardedWin32AdapterDisabled = pilotContractEvidence?.GuardedWin32AdapterMustRemainDisabled == true &&
                                          pilotContractEvidence.GuardedWin32AdapterDisabled &&
                                          pilotContractEvidence.PilotEnabled == false;
        var productionCutoverDisabled = pilotContractEvidence?.ProductionCutoverMustRemainDisabled == true &&
                                        pilotContractEvidence.ProductionCutoverDisabled;

        var stopReason = ResolveStopReason(
            pilotContractEvidence,
            pilotFinalSwitchEvidence,
            realExecutionSwitchEvidence,
            realExecutionResult,
            pilotContractReady,
            pilotFinalSwitchReady,
            finalEnablementSwitchImplemented,
            finalEnablementSwitchApproved,
            rollbackPlanArchived,
            operatorConfirmationArchived,
            realInputDisabled,
            guardedWin32AdapterDisabled,
            productionCutoverDisabled);

        // Ready exactly when no blocker was found, since ResolveStopReason returns string.Empty
        // only after every check passes.
        var canRequest = string.IsNullOrWhiteSpace(stopReason);
        var checklistLines = BuildChecklistLines(
            pilotContractEvidence,
            pilotFinalSwitchEvidence,
            pilotContractReady,
            pilotFinalSwitchReady,
            finalEnablementSwitchImplemented,
            finalEnablementSwitchApproved,
            rollbackPlanArchived,
            operatorConfirmationArchived,
            realInputDisabled,
            guardedWin32AdapterDisabled,
            productionCutoverDisabled,
            canRequest,
            stopReason);

        var message = canRequest
            ? "Guarded Win32 adapter pilot enablement review inputs are ready. The pilot, real input, guarded adapter, and production cutover remain disabled until the enablement review passes."
            : $"Guarded Win32 adapter pilot enablement review inputs are blocked: {stopReason}.";

        // Null records give empty evidence IDs and stop reasons here, while the checklist shows
        // the same empty values as "(unknown)".
        return new RunGuardedWin32AdapterPilotEnablementReviewStatus(
            StatusSource,
            pilotContractReady,
            pilotContractEvidence?.EvidenceId ?? string.Empty,
            pilotContractEvidence?.StopReason ?? string.Empty,
            pilotFinalSwitchReady,
            pilotFinalSwitchEvidence?.EvidenceId ?? string.Empty,
            pilotFinalSwitchEvidence?.StopReason ?? string.Empty,
            finalEnablementSwitchImplemented,
            finalEnablementSwitchApproved,
            rollbackPlanArchived,
            operatorConfirmationArchived,
            realInputDisabled,
            guardedWin32AdapterDisabled,
            productionCutoverDisabled,
            stopReason,
            message,
            checklistLines);
    }

    /// <summary>
    /// Checks run in a fixed priority: contract presence and readiness, final switch presence, real
    /// execution records, the three safety locks, the individual final switch flags, then overall
    /// final switch readiness. For example, a ready contract with a final switch that is
    /// implemented but unapproved returns the approval-missing reason, not final-switch-blocked,
    /// because the specific checks come first. Reordering these checks changes which reason callers
    /// see.
    /// </summary>
    private static string ResolveStopReason(
        RunGuardedWin32AdapterPilotContractEvidence? pilotContractEvidence,
        RunGuardedWin32AdapterPilotFinalSwitchEvidence? pilotFinalSwitchEvidence,
        RunRealExecutionSwitchEvidence? realExecutionSwitchEvidence,
        RunRealExecutionResult? realExecutionResult,
        bool pilotContractReady,
        bool pilotFinalSwitchReady,
        bool finalEnablementSwitchImplemented,
        bool finalEnablementSwitchApproved,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        bool realInputDisabled,
        bool guardedWin32AdapterDisabled,
        bool productionCutoverDisabled)
    {
        if (pilotContractEvidence is null)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-contract-missing";
        }

        if (!pilotContractReady)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-contract-blocked";
        }

        // The same final-switch-missing code is returned here for a null record and later for a
        // switch that is not implemented.
        if (pilotFinalSwitchEvidence is null)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-final-switch-missing";
        }

        if (realExecutionSwitchEvidence is null)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-real-execution-switch-missing";
        }

        if (realExecutionResult is null)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-real-execution-result-missing";
        }

        // The lock checks come before the final switch flags, so an open lock is reported even
        // when approvals are also missing.
        if (!realInputDisabled)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-real-input-open";
        }

        if (!guardedWin32AdapterDisabled)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-adapter-open";
        }

        if (!productionCutoverDisabled)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-production-cutover-open";
        }

        if (!finalEnablementSwitchImplemented)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-final-switch-missing";
        }

        if (!finalEnablementSwitchApproved)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-final-switch-approval-missing";
        }

        if (!rollbackPlanArchived)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-rollback-archive-missing";
        }

        if (!operatorConfirmationArchived)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-operator-confirmation-missing";
        }

        // Reached only when the four individual flags pass; this catches the remaining readiness
        // conditions, such as review flags, a blank evidence ID or a non-blank upstream stop
        // reason.
        if (!pilotFinalSwitchReady)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-status-final-switch-blocked";
        }

        // An empty result is the only signal BuildStatus uses to mark the review as requestable.
        return string.Empty;
    }

    /// <summary>
    /// Produces sixteen lines in a fixed order, from overall status down to the final stop reason.
    /// The wording pairs vary by line: Ready/Blocked, Ready/Missing, Implemented/Missing or
    /// Disabled/Enabled, so each boolean shows with its own labels.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        RunGuardedWin32AdapterPilotContractEvidence? pilotContractEvidence,
        RunGuardedWin32AdapterPilotFinalSwitchEvidence? pilotFinalSwitchEvidence,
        bool pilotContractReady,
        bool pilotFinalSwitchReady,
        bool finalEnablementSwitchImplemented,
        bool finalEnablementSwitchApproved,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        bool realInputDisabled,
        bool guardedWin32AdapterDisabled,
        bool productionCutoverDisabled,
        bool canRequest,
        string stopReason)
    {
        return
        [
            $"Pilot enablement status: {(canRequest ? "Ready" : "Blocked")}",
            $"Pilot enablement status source: {StatusSource}",
            $"Pilot contract: {(pilotContractReady ? "Ready" : "Blocked")}",
            $"Pilot contract evidence ID: {FormatUnknown(pilotContractEvidence?.EvidenceId ?? string.Empty)}",
            $"Pilot contract stop reason: {FormatUnknown(pilotContractEvidence?.StopReason ?? string.Empty)}",
            $"Pilot final switch: {(pilotFinalSwitchReady ? "Ready" : "Blocked")}",
            $"Pilot final switch evidence ID: {FormatUnknown(pilotFinalSwitchEvidence?.EvidenceId ?? string.Empty)}",
            $"Pilot final switch stop reason: {FormatUnknown(pilotFinalSwitchEvidence?.StopReason ?? string.Empty)}",
            $"Final enablement switch: {(finalEnablementSwitchImplemented ? "Implemented" : "Missing")}",
            $"Final enablement approval: {(finalEnablementSwitchApproved ? "Ready" : "Blocked")}",
            $"Rollback archive: {(rollbackPlanArchived ? "Ready" : "Missing")}",
            $"Operator confirmation archive: {(operatorConfirmationArchived ? "Ready" : "Missing")}",
            $"Real input: {(realInputDisabled ? "Disabled" : "Enabled")}",
            $"Guarded Win32 adapter: {(guardedWin32AdapterDisabled ? "Disabled" : "Enabled")}",
            $"Production cutover: {(productionCutoverDisabled ? "Disabled" : "Enabled")}",
            $"Pilot enablement status stop reason: {FormatUnknown(stopReason)}"
        ];
    }

    /// <summary>
    /// A contract is ready only if it is non-null, can request review, is review-only, has the
    /// pilot and the WinUI start command off, requires real input, adapter and cutover to stay
    /// disabled, has a non-blank evidence ID and a blank stop reason. The actual adapter-disabled
    /// and cutover-disabled states are checked separately in BuildStatus.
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
               !string.IsNullOrWhiteSpace(pilotContract.EvidenceId) &&
               string.IsNullOrWhiteSpace(pilotContract.StopReason);
    }

    /// <summary>
    /// Applies the same rules as the contract check, and additionally requires the final switch to
    /// be implemented and approved, so a non-ready result can come from any single failed
    /// condition.
    /// </summary>
    private static bool HasReadyPilotFinalSwitch(
        RunGuardedWin32AdapterPilotFinalSwitchEvidence? pilotFinalSwitch)
    {
        return pilotFinalSwitch is not null &&
               pilotFinalSwitch.CanRequestPilotFinalSwitchReview &&
               pilotFinalSwitch.FinalSwitchReviewOnly &&
               pilotFinalSwitch.FinalSwitchImplemented &&
               pilotFinalSwitch.FinalSwitchApproved &&
               pilotFinalSwitch.PilotEnabled == false &&
               pilotFinalSwitch.WinUiStartCommandCanExecute == false &&
               pilotFinalSwitch.WinUiRealInputMustRemainDisabled &&
               pilotFinalSwitch.GuardedWin32AdapterMustRemainDisabled &&
               pilotFinalSwitch.ProductionCutoverMustRemainDisabled &&
               !string.IsNullOrWhiteSpace(pilotFinalSwitch.EvidenceId) &&
               string.IsNullOrWhiteSpace(pilotFinalSwitch.StopReason);
    }

    /// <summary>
    /// Null, empty or whitespace-only values are shown as "(unknown)", so blank IDs and stop
    /// reasons never print as empty checklist text.
    /// </summary>
    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}
