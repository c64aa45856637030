/*
 * Turns the Gate 2 operator machine evidence status, the Gate 8 formal cutover status and three
 * operator-supplied review flags into a pilot contract status. BuildStatus flattens each nullable
 * source into plain booleans, where a missing source or a missing value counts as false. It then
 * resolves one stop reason in a fixed order, builds checklist lines from the same values and packs
 * everything into RunGuardedWin32AdapterPilotContractStatus. The null sources are passed alongside
 * the flattened flags so the stop reason can tell a missing status from an unready one.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotContractStatusService
    : IRunGuardedWin32AdapterPilotContractStatusService
{
    /// <summary>
    /// Fixed text stored as every status's StatusSource. The checklist repeats the same wording as
    /// a separate literal, so the two must be edited together.
    /// </summary>
    private const string StatusSource = "Gate 2 operator evidence and Gate 8 formal cutover pipeline";

    public RunGuardedWin32AdapterPilotContractStatus BuildStatus(
        WinUiMigrationOperatorMachineEvidenceStatus? operatorMachineStatus,
        WinUiMigrationGate8FormalCutoverStatus? gate8FormalCutoverStatus,
        bool pilotImplementationReviewed,
        bool rollbackPlanReviewed,
        bool operatorConfirmationRecorded)
    {
        // "== true" maps both a null status and a false property to false, so downstream code
        // never sees a nullable bool.
        var gate2OperatorEvidenceReady = operatorMachineStatus?.AllRequiredEvidenceReady == true;
        var gate8EvidenceLoaded = gate8FormalCutoverStatus?.EvidenceLoaded == true;
        var gate8FormalCutoverReady = gate8FormalCutoverStatus?.Gate8FormalCutoverReady == true;
        var gate8ApprovalReady = gate8FormalCutoverStatus?.Gate8ApprovalReady == true;
        var gate8FinalReviewerSignoffArchived = gate8FormalCutoverStatus?.Gate8FinalReviewerSignoffArchived == true;
        var gate8FormalCutoverAllowed = gate8FormalCutoverStatus?.FormalCutoverAllowed == true;
        var gate8CanRequestFormalCutover = gate8FormalCutoverStatus?.CanRequestFormalCutover == true;
        // The flags alone cannot tell "no Gate 2 status" from "Gate 2 not ready", which is why the
        // status objects themselves are passed as well.
        var stopReason = ResolveStopReason(
            operatorMachineStatus,
            gate8FormalCutoverStatus,
            gate2OperatorEvidenceReady,
            gate8EvidenceLoaded,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            gate8FormalCutoverAllowed,
            gate8CanRequestFormalCutover,
            pilotImplementationReviewed,
            rollbackPlanReviewed,
            operatorConfirmationRecorded);
        // A blank stop reason means the inputs are ready; any text means blocked.
        var canRequest = string.IsNullOrWhiteSpace(stopReason);
        var checklistLines = BuildChecklistLines(
            operatorMachineStatus,
            gate8FormalCutoverStatus,
            gate2OperatorEvidenceReady,
            gate8EvidenceLoaded,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            gate8FormalCutoverAllowed,
            gate8CanRequestFormalCutover,
            pilotImplementationReviewed,
            rollbackPlanReviewed,
            operatorConfirmationRecorded,
            canRequest,
            stopReason);
        // Example: with no Gate 8 status the message becomes "Guarded Win32 adapter pilot contract
        // inputs are blocked: run-guarded-win32-adapter-pilot-contract-status-gate8-missing."
        var message = canRequest
            ? "Guarded Win32 adapter pilot contract inputs are ready. The pilot, real input, guarded adapter, and production cutover remain disabled until the existing pilot contract gate and final switch pass."
            : $"Guarded Win32 adapter pilot contract inputs are blocked: {stopReason}.";

        // Arguments are positional and must match the constructor order. The Gate 2 message and
        // Gate 8 stop reason are copied from the source statuses, or are empty when those statuses
        // are null.
        return new RunGuardedWin32AdapterPilotContractStatus(
            StatusSource,
            gate8FormalCutoverStatus?.SummaryPath ?? string.Empty,
            gate2OperatorEvidenceReady,
            gate8EvidenceLoaded,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            gate8FormalCutoverAllowed,
            gate8CanRequestFormalCutover,
            pilotImplementationReviewed,
            rollbackPlanReviewed,
            operatorConfirmationRecorded,
            operatorMachineStatus?.Message ?? string.Empty,
            gate8FormalCutoverStatus?.StopReason ?? string.Empty,
            stopReason,
            message,
            checklistLines);
    }

    /// <summary>
    /// Checks in order: Gate 2 status present, Gate 2 ready, Gate 8 status present, evidence
    /// loaded, formal cutover ready, approval, final sign-off, cutover allowed and cutover
    /// requestable. The pilot review, rollback review and operator confirmation follow. The first
    /// failure is returned: when Gate 2 is not ready, the Gate 8 checks are never reached even if
    /// Gate 8 is null. All passing yields the empty string.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationOperatorMachineEvidenceStatus? operatorMachineStatus,
        WinUiMigrationGate8FormalCutoverStatus? gate8FormalCutoverStatus,
        bool gate2OperatorEvidenceReady,
        bool gate8EvidenceLoaded,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool gate8FormalCutoverAllowed,
        bool gate8CanRequestFormalCutover,
        bool pilotImplementationReviewed,
        bool rollbackPlanReviewed,
        bool operatorConfirmationRecorded)
    {
        if (operatorMachineStatus is null)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-gate2-missing";
        }

        if (!gate2OperatorEvidenceReady)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-gate2-operator-evidence-missing";
        }

        // A null Gate 8 status would also fail every later Gate 8 flag check, so this earlier
        // check is what gives it its own reason.
        if (gate8FormalCutoverStatus is null)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-gate8-missing";
        }

        if (!gate8EvidenceLoaded)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-gate8-evidence-missing";
        }

        if (!gate8FormalCutoverReady)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-gate8-formal-cutover-missing";
        }

        if (!gate8ApprovalReady)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-gate8-approval-missing";
        }

        if (!gate8FinalReviewerSignoffArchived)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-final-signoff-missing";
        }

        if (!gate8FormalCutoverAllowed)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-formal-cutover-not-allowed";
        }

        if (!gate8CanRequestFormalCutover)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-gate8-blocked";
        }

        if (!pilotImplementationReviewed)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-pilot-implementation-review-missing";
        }

        if (!rollbackPlanReviewed)
        {
            return "run-guarded-win32-adapter-pilot-contract-status-rollback-plan-review-missing";
        }

        // The last check is folded into the return: a missing confirmation gives its reason,
        // otherwise the empty string signals ready.
        return !operatorConfirmationRecorded
            ? "run-guarded-win32-adapter-pilot-contract-status-operator-confirmation-missing"
            : string.Empty;
    }

    /// <summary>
    /// Produces 16 lines in fixed order. Review flags show as "Operator input" or "Missing", and
    /// blank text, including a blank final stop reason, shows as "(unknown)". So a ready status
    /// reads "Pilot contract status stop reason: (unknown)", not "(none)" as in the contract
    /// service's checklist.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        WinUiMigrationOperatorMachineEvidenceStatus? operatorMachineStatus,
        WinUiMigrationGate8FormalCutoverStatus? gate8FormalCutoverStatus,
        bool gate2OperatorEvidenceReady,
        bool gate8EvidenceLoaded,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool gate8FormalCutoverAllowed,
        bool gate8CanRequestFormalCutover,
        bool pilotImplementationReviewed,
        bool rollbackPlanReviewed,
        bool operatorConfirmationRecorded,
        bool canRequest,
        string stopReason)
    {
        return
        [
            $"Pilot contract status: {(canRequest ? "Ready" : "Blocked")}",
            "Pilot contract status source: Gate 2 operator evidence and Gate 8 formal cutover pipeline",
            $"Gate 2 operator evidence: {(gate2OperatorEvidenceReady ? "Ready" : "Blocked")}",
            $"Gate 2 operator evidence message: {FormatUnknown(operatorMachineStatus?.Message ?? string.Empty)}",
            $"Gate 8 pipeline evidence: {(gate8EvidenceLoaded ? "Loaded" : "Missing")}",
            $"Gate 8 summary path: {FormatUnknown(gate8FormalCutoverStatus?.SummaryPath ?? string.Empty)}",
            $"Gate 8 formal cutover readiness: {(gate8FormalCutoverReady ? "Ready" : "Blocked")}",
            $"Gate 8 approval: {(gate8ApprovalReady ? "Ready" : "Blocked")}",
            $"Gate 8 final reviewer sign-off: {(gate8FinalReviewerSignoffArchived ? "Archived" : "Missing")}",
            $"Gate 8 formal cutover allowed: {FormatBoolean(gate8FormalCutoverAllowed)}",
            $"Gate 8 can request formal cutover: {FormatBoolean(gate8CanRequestFormalCutover)}",
            $"Gate 8 stop reason: {FormatUnknown(gate8FormalCutoverStatus?.StopReason ?? string.Empty)}",
            $"Pilot implementation review source: {(pilotImplementationReviewed ? "Operator input" : "Missing")}",
            $"Rollback plan review source: {(rollbackPlanReviewed ? "Operator input" : "Missing")}",
            $"Operator confirmation source: {(operatorConfirmationRecorded ? "Operator input" : "Missing")}",
            $"Pilot contract status stop reason: {FormatUnknown(stopReason)}"
        ];
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Whitespace-only input is treated the same as empty.
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}
