/*
 * Turns a Gate 8 formal cutover status, which may be null, into a final switch status record for
 * the guarded Win32 adapter pilot. BuildStatus reduces the Gate 8 object to booleans with
 * null-tolerant checks and sets four final-switch flags of its own. It then asks ResolveStopReason
 * for the first failing condition and treats an empty stop reason as ready. The same values feed
 * BuildChecklistLines, the message and the returned record, so all three describe one evaluation.
 * Nothing is kept between calls.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Run;

public sealed class RunGuardedWin32AdapterPilotFinalSwitchStatusService : IRunGuardedWin32AdapterPilotFinalSwitchStatusService
{
    /// <summary>
    /// Reported as the status source both in the returned record and in the second checklist line,
    /// so the two always agree.
    /// </summary>
    private const string StatusSource = "Gate 8 formal cutover pipeline";
    /// <summary>
    /// Used for the approval line when no approval is recorded; the recorded case builds its text
    /// inline.
    /// </summary>
    private const string MissingFinalSwitchApprovalSourceLine = "Final switch approval source: Missing";

    public RunGuardedWin32AdapterPilotFinalSwitchStatus BuildStatus(WinUiMigrationGate8FormalCutoverStatus gate8FormalCutoverStatus)
    {
        // Each `?. == true` comparison maps a null status and a false flag alike to false, so a
        // null input never throws here and every Gate 8 flag reads as not met.
        bool gate8EvidenceLoaded = gate8FormalCutoverStatus?.EvidenceLoaded == true;
        bool gate8FormalCutoverReady = gate8FormalCutoverStatus?.Gate8FormalCutoverReady == true;
        bool gate8ApprovalReady = gate8FormalCutoverStatus?.Gate8ApprovalReady == true;
        bool gate8FinalReviewerSignoffArchived = gate8FormalCutoverStatus?.Gate8FinalReviewerSignoffArchived == true;
        bool gate8FormalCutoverAllowed = gate8FormalCutoverStatus?.FormalCutoverAllowed == true;
        bool gate8CanRequestFormalCutover = gate8FormalCutoverStatus?.CanRequestFormalCutover == true;
        // The final-switch flags are fixed locals, not inputs: implementation review counts as
        // done, while approval, rollback archive and operator confirmation count as absent. With
        // these values, any status that passes the Gate 8 checks stops at approval-missing.
        bool finalSwitchImplementationReviewed = true;
        bool finalSwitchApprovalRecorded = false;
        bool rollbackPlanArchived = false;
        bool operatorConfirmationArchived = false;
        string stopReason = ResolveStopReason(
            gate8FormalCutoverStatus,
            gate8EvidenceLoaded,
            gate8CanRequestFormalCutover,
            finalSwitchImplementationReviewed,
            finalSwitchApprovalRecorded,
            rollbackPlanArchived,
            operatorConfirmationArchived);
        // Readiness comes only from the stop reason: an empty or whitespace reason means ready.
        // ResolveStopReason therefore returns string.Empty only when every check passes.
        bool canRequest = string.IsNullOrWhiteSpace(stopReason);
        IReadOnlyList<string> checklistLines = BuildChecklistLines(
            gate8FormalCutoverStatus,
            gate8EvidenceLoaded,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            gate8FormalCutoverAllowed,
            gate8CanRequestFormalCutover,
            finalSwitchImplementationReviewed,
            finalSwitchApprovalRecorded,
            rollbackPlanArchived,
            operatorConfirmationArchived,
            canRequest,
            stopReason);
        string message = canRequest
            ? "Guarded Win32 adapter pilot final switch review inputs are ready. The pilot remains disabled until final switch approval, rollback evidence, and operator confirmation are archived."
            : $"Guarded Win32 adapter pilot final switch review inputs are blocked: {stopReason}.";

        // The null-safe fallbacks give an empty summary path and Gate 8 stop reason when no status
        // was passed. The record carries both the Gate 8 stop reason and this service's own.
        return new RunGuardedWin32AdapterPilotFinalSwitchStatus(
            StatusSource,
            gate8FormalCutoverStatus?.SummaryPath ?? string.Empty,
            gate8EvidenceLoaded,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            gate8FormalCutoverAllowed,
            gate8CanRequestFormalCutover,
            finalSwitchImplementationReviewed,
            finalSwitchApprovalRecorded,
            rollbackPlanArchived,
            operatorConfirmationArchived,
            gate8FormalCutoverStatus?.StopReason ?? string.Empty,
            stopReason,
            message,
            checklistLines);
    }

    /// <summary>
    /// Checks run in a fixed order and return the first one that fails, so a caller sees only the
    /// earliest blocker. For example, loaded evidence that cannot request formal cutover yields
    /// gate8-blocked even though approval is also missing. The null check comes first because the
    /// booleans cannot tell a missing status from false flags. Of the Gate 8 readiness flags, only
    /// CanRequestFormalCutover is checked; the others appear only in the checklist.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationGate8FormalCutoverStatus gate8FormalCutoverStatus,
        bool gate8EvidenceLoaded,
        bool gate8CanRequestFormalCutover,
        bool finalSwitchImplementationReviewed,
        bool finalSwitchApprovalRecorded,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived)
    {
        if (gate8FormalCutoverStatus is null)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-status-gate8-missing";
        }

        if (!gate8EvidenceLoaded)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-status-gate8-evidence-missing";
        }

        if (!gate8CanRequestFormalCutover)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-status-gate8-blocked";
        }

        if (!finalSwitchImplementationReviewed)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-status-implementation-review-missing";
        }

        if (!finalSwitchApprovalRecorded)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-status-approval-missing";
        }

        if (!rollbackPlanArchived)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-status-rollback-archive-missing";
        }

        if (!operatorConfirmationArchived)
        {
            return "run-guarded-win32-adapter-pilot-final-switch-status-operator-confirmation-missing";
        }

        return string.Empty;
    }

    /// <summary>
    /// Produces fifteen lines in a fixed display order. Each boolean maps to a word pair such as
    /// Ready/Blocked or Loaded/Missing, and empty text shows as (unknown). For example, a null
    /// status gives "Gate 8 pipeline evidence: Missing" and "Gate 8 summary path: (unknown)".
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        WinUiMigrationGate8FormalCutoverStatus gate8FormalCutoverStatus,
        bool gate8EvidenceLoaded,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool gate8FormalCutoverAllowed,
        bool gate8CanRequestFormalCutover,
        bool finalSwitchImplementationReviewed,
        bool finalSwitchApprovalRecorded,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        bool canRequest,
        string stopReason)
    {
        return new[]
        {
            $"Final switch status: {(canRequest ? "Ready" : "Blocked")}",
            $"Final switch status source: {StatusSource}",
            $"Gate 8 pipeline evidence: {(gate8EvidenceLoaded ? "Loaded" : "Missing")}",
            $"Gate 8 summary path: {FormatUnknown(gate8FormalCutoverStatus?.SummaryPath ?? string.Empty)}",
            $"Gate 8 formal cutover: {(gate8FormalCutoverReady ? "Ready" : "Blocked")}",
            $"Gate 8 approval: {(gate8ApprovalReady ? "Ready" : "Blocked")}",
            $"Gate 8 final reviewer sign-off: {(gate8FinalReviewerSignoffArchived ? "Ready" : "Missing")}",
            $"Gate 8 formal cutover allowed: {FormatBoolean(gate8FormalCutoverAllowed)}",
            $"Gate 8 can request formal cutover: {FormatBoolean(gate8CanRequestFormalCutover)}",
            $"Gate 8 stop reason: {FormatUnknown(gate8FormalCutoverStatus?.StopReason ?? string.Empty)}",
            $"Final switch implementation review source: {(finalSwitchImplementationReviewed ? "Core status service" : "Missing")}",
            finalSwitchApprovalRecorded
                ? "Final switch approval source: Recorded"
                : MissingFinalSwitchApprovalSourceLine,
            $"Final switch rollback archive source: {(rollbackPlanArchived ? "Archived" : "Missing")}",
            $"Final switch operator confirmation source: {(operatorConfirmationArchived ? "Archived" : "Missing")}",
            $"Final switch status stop reason: {FormatUnknown(stopReason)}",
        };
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Whitespace-only text is treated like empty, so a stop reason made of spaces prints as
    /// (unknown).
    /// </summary>
    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}
