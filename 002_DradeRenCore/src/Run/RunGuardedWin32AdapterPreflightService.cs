/*
 * Decides whether a guarded Win32 adapter preflight may be requested. It combines
 * production-cutover, rehearsal-execution, dry-run action map, action rehearsal and window-bounds
 * evidence with six reviewer flags carried on an immutable request. Evaluate first turns each
 * evidence object into readiness booleans. ResolveStopReason then walks an ordered list of checks
 * and returns the code of the first one that fails, or an empty string when all pass. That stop
 * reason sets the ready flag, the message and the last checklist line, and the checklist plus the
 * upstream IDs are hashed into a repeatable evidence ID. The checklist reports the pilot, start
 * command, real input and adapter as disabled in every outcome.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DradeRen.Core.Run;

/// <summary>
/// Holds the inputs for Evaluate. Every evidence object may be null, and a null one makes the
/// preflight block rather than throw. The three trailing evidence parameters default to null, so a
/// caller that omits them gets a blocked result with a missing-evidence stop reason rather than an
/// error.
/// </summary>
public sealed class RunGuardedWin32AdapterPreflightRequest
{
    public RunGuardedWin32AdapterPreflightRequest(
        RunProductionCutoverReadinessEvidence? productionCutoverReadinessEvidence,
        RunRealExecutionResult? rehearsalExecution,
        bool adapterImplementationReviewed,
        bool dryRunActionMappingReviewed,
        bool mouseSafetyReviewed,
        bool windowTargetBoundsReviewed,
        bool rollbackRehearsalReviewed,
        bool operatorConfirmed,
        RunDryRunActionMapEvidence? dryRunActionMapEvidence = null,
        RunDryRunActionRehearsalEvidence? dryRunActionRehearsalEvidence = null,
        RunWindowBoundsEvidence? windowBoundsEvidence = null)
    {
        ProductionCutoverReadinessEvidence = productionCutoverReadinessEvidence;
        RehearsalExecution = rehearsalExecution;
        AdapterImplementationReviewed = adapterImplementationReviewed;
        DryRunActionMappingReviewed = dryRunActionMappingReviewed;
        MouseSafetyReviewed = mouseSafetyReviewed;
        WindowTargetBoundsReviewed = windowTargetBoundsReviewed;
        RollbackRehearsalReviewed = rollbackRehearsalReviewed;
        OperatorConfirmed = operatorConfirmed;
        DryRunActionMapEvidence = dryRunActionMapEvidence;
        DryRunActionRehearsalEvidence = dryRunActionRehearsalEvidence;
        WindowBoundsEvidence = windowBoundsEvidence;
    }

    public RunProductionCutoverReadinessEvidence? ProductionCutoverReadinessEvidence { get; }

    public RunRealExecutionResult? RehearsalExecution { get; }

    public bool AdapterImplementationReviewed { get; }

    public bool DryRunActionMappingReviewed { get; }

    public bool MouseSafetyReviewed { get; }

    public bool WindowTargetBoundsReviewed { get; }

    public bool RollbackRehearsalReviewed { get; }

    public bool OperatorConfirmed { get; }

    public RunDryRunActionMapEvidence? DryRunActionMapEvidence { get; }

    public RunDryRunActionRehearsalEvidence? DryRunActionRehearsalEvidence { get; }

    public RunWindowBoundsEvidence? WindowBoundsEvidence { get; }
}

/// <summary>
/// Keeps no state beyond a constant prefix, so one instance can evaluate any number of requests.
/// </summary>
public sealed class RunGuardedWin32AdapterPreflightService : IRunGuardedWin32AdapterPreflightService
{
    /// <summary>
    /// Leads every evidence ID this service produces, which keeps these IDs apart from those made
    /// by other evidence services.
    /// </summary>
    private const string EvidenceIdPrefix = "run-guarded-win32-adapter-preflight-";

    /// <summary>
    /// A null request throws ArgumentNullException. Missing or failing evidence inside a request is
    /// reported through the returned stop reason instead.
    /// </summary>
    public RunGuardedWin32AdapterPreflightEvidence Evaluate(RunGuardedWin32AdapterPreflightRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var production = request.ProductionCutoverReadinessEvidence;
        var rehearsal = request.RehearsalExecution;
        var actionMap = request.DryRunActionMapEvidence;
        var actionRehearsal = request.DryRunActionRehearsalEvidence;
        var windowBounds = request.WindowBoundsEvidence;
        // Production evidence counts only if it allows a cutover review and carries a non-blank
        // ID. It must also still report the WinUI start command as not executable and real input
        // as required to stay disabled.
        var productionCutoverReviewReady =
            production is not null &&
            production.CanRequestProductionCutoverReview &&
            !production.WinUiStartCommandCanExecute &&
            production.WinUiRealInputMustRemainDisabled &&
            HasText(production.EvidenceId);
        var rehearsalReady =
            rehearsal is not null &&
            rehearsal.CanInvokeCoreExecution &&
            rehearsal.SwitchEvidenceReady &&
            rehearsal.DryRunReady &&
            HasText(rehearsal.EvidenceId);
        // Kept apart from rehearsalReady so ResolveStopReason can tell a rehearsal that requested
        // real input from one that is not ready at all.
        var rehearsalOnly = rehearsal is not null && rehearsal.IsRehearsal && !rehearsal.RealInputRequested;
        // Comparing with == true maps a null rehearsal to false, so missing rehearsal evidence is
        // never reported as having sent real input.
        var realInputSent = rehearsal?.RealInputSent == true;
        var dryRunActionMapComplete = HasExecutableActionMap(actionMap);
        var windowBoundsEvidenceReady = HasWindowBoundsEvidence(windowBounds);
        // Either the action map's own bounds flag or ready window-bounds evidence satisfies this.
        // It feeds the checklist and the result, while ResolveStopReason gates on
        // windowBoundsEvidenceReady directly.
        var dryRunActionMapWindowBoundsReady = actionMap?.HasWindowTargetBounds == true || windowBoundsEvidenceReady;
        var dryRunActionRehearsalReady = HasExecutableActionRehearsal(actionRehearsal);
        // Stricter than HasExecutableActionRehearsal, which accepts zero mouse steps because 0
        // equals 0. Here at least one mouse step is needed and every one must have a target point.
        // Example: 4 mouse steps with 3 points fails both checks, while 0 and 0 passes the
        // executable check but fails this one.
        var dryRunActionRehearsalBoundsReady = actionRehearsal is not null &&
            actionRehearsal.MouseStepCount > 0 &&
            actionRehearsal.MouseTargetPointCount == actionRehearsal.MouseStepCount;
        // The first failing check wins, so the stop reason names a single problem even when
        // several inputs are missing at once.
        var stopReason = ResolveStopReason(
            production,
            productionCutoverReviewReady,
            rehearsal,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            dryRunActionMapComplete,
            dryRunActionMapWindowBoundsReady,
            windowBoundsEvidenceReady,
            actionRehearsal,
            dryRunActionRehearsalReady,
            dryRunActionRehearsalBoundsReady,
            request);
        // Readiness is defined only by an empty stop reason. A new gate belongs in
        // ResolveStopReason, not on this line.
        var canRequestGuardedWin32AdapterPreflight = string.IsNullOrWhiteSpace(stopReason);
        var checklistLines = BuildChecklistLines(
            canRequestGuardedWin32AdapterPreflight,
            productionCutoverReviewReady,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            dryRunActionMapComplete,
            dryRunActionMapWindowBoundsReady,
            windowBoundsEvidenceReady,
            dryRunActionRehearsalReady,
            dryRunActionRehearsalBoundsReady,
            actionMap,
            actionRehearsal,
            windowBounds,
            request,
            stopReason);
        // Hashing the checklist as well as the upstream IDs gives different IDs to two evaluations
        // with the same sources but different reviewer flags.
        var evidenceId = CreateEvidenceId(
            production?.EvidenceId,
            rehearsal?.EvidenceId,
            actionMap?.EvidenceId,
            actionRehearsal?.EvidenceId,
            windowBounds?.EvidenceId,
            canRequestGuardedWin32AdapterPreflight,
            stopReason,
            checklistLines);
        var message = canRequestGuardedWin32AdapterPreflight
            ? "Guarded Win32 adapter preflight review is complete. Start, real input, and the guarded adapter remain disabled until final production switch approval is archived."
            : $"Guarded Win32 adapter preflight is blocked: {stopReason}.";
        // The three literal flags after the ready flag are fixed in every result and do not depend
        // on the request.
        return new RunGuardedWin32AdapterPreflightEvidence(
            canRequestGuardedWin32AdapterPreflight,
            false,
            true,
            true,
            productionCutoverReviewReady,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            dryRunActionMapComplete,
            dryRunActionMapWindowBoundsReady,
            dryRunActionRehearsalReady,
            dryRunActionRehearsalBoundsReady,
            windowBoundsEvidenceReady,
            request.AdapterImplementationReviewed,
            request.DryRunActionMappingReviewed,
            request.MouseSafetyReviewed,
            request.WindowTargetBoundsReviewed,
            request.RollbackRehearsalReviewed,
            request.OperatorConfirmed,
            production?.EvidenceId ?? string.Empty,
            rehearsal?.EvidenceId ?? string.Empty,
            actionMap?.EvidenceId ?? string.Empty,
            actionRehearsal?.EvidenceId ?? string.Empty,
            actionRehearsal?.StopReason ?? string.Empty,
            windowBounds?.EvidenceId ?? string.Empty,
            windowBounds?.StopReason ?? string.Empty,
            actionMap?.MappedActionCount ?? 0,
            actionMap?.DryRunStepCount ?? 0,
            actionRehearsal?.ExecutableStepCount ?? 0,
            actionRehearsal?.PlannedStepCount ?? 0,
            actionRehearsal?.MouseTargetPointCount ?? 0,
            actionRehearsal?.MouseStepCount ?? 0,
            checklistLines,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Checks run in a fixed order: upstream evidence, then the action map, window bounds and
    /// action rehearsal, then the six reviewer flags. Each null check comes before the matching
    /// readiness check, so a missing object is reported as missing rather than blocked. Reordering
    /// changes which code callers see when several things fail.
    /// </summary>
    private static string ResolveStopReason(
        RunProductionCutoverReadinessEvidence? production,
        bool productionCutoverReviewReady,
        RunRealExecutionResult? rehearsal,
        bool rehearsalReady,
        bool rehearsalOnly,
        bool realInputSent,
        bool dryRunActionMapComplete,
        bool dryRunActionMapWindowBoundsReady,
        bool windowBoundsEvidenceReady,
        RunDryRunActionRehearsalEvidence? actionRehearsal,
        bool dryRunActionRehearsalReady,
        bool dryRunActionRehearsalBoundsReady,
        RunGuardedWin32AdapterPreflightRequest request)
    {
        if (production is null)
        {
            return "run-guarded-win32-adapter-preflight-production-cutover-missing";
        }

        if (!productionCutoverReviewReady)
        {
            return "run-guarded-win32-adapter-preflight-production-cutover-blocked";
        }

        if (rehearsal is null)
        {
            return "run-guarded-win32-adapter-preflight-rehearsal-missing";
        }

        if (!rehearsalReady)
        {
            return "run-guarded-win32-adapter-preflight-rehearsal-blocked";
        }

        // Sent real input is checked before rehearsal-only. A rehearsal that both requested and
        // sent input therefore reports the sent-input code.
        if (realInputSent)
        {
            return "run-guarded-win32-adapter-preflight-real-input-sent";
        }

        if (!rehearsalOnly)
        {
            return "run-guarded-win32-adapter-preflight-rehearsal-only-missing";
        }

        if (!dryRunActionMapComplete)
        {
            return "run-guarded-win32-adapter-preflight-action-map-missing";
        }

        if (!windowBoundsEvidenceReady)
        {
            return "run-guarded-win32-adapter-preflight-window-bounds-evidence-missing";
        }

        if (actionRehearsal is null)
        {
            return "run-guarded-win32-adapter-preflight-action-rehearsal-missing";
        }

        if (!dryRunActionRehearsalReady)
        {
            return "run-guarded-win32-adapter-preflight-action-rehearsal-blocked";
        }

        if (!dryRunActionRehearsalBoundsReady)
        {
            return "run-guarded-win32-adapter-preflight-action-rehearsal-bounds-missing";
        }

        // Reviewer flags are consulted only after all evidence passes, so a fully confirmed
        // request with broken evidence still reports the evidence problem.
        if (!request.AdapterImplementationReviewed)
        {
            return "run-guarded-win32-adapter-preflight-adapter-implementation-review-missing";
        }

        if (!request.DryRunActionMappingReviewed)
        {
            return "run-guarded-win32-adapter-preflight-dry-run-action-mapping-review-missing";
        }

        if (!request.MouseSafetyReviewed)
        {
            return "run-guarded-win32-adapter-preflight-mouse-safety-review-missing";
        }

        if (!request.WindowTargetBoundsReviewed)
        {
            return "run-guarded-win32-adapter-preflight-window-target-bounds-review-missing";
        }

        if (!request.RollbackRehearsalReviewed)
        {
            return "run-guarded-win32-adapter-preflight-rollback-rehearsal-review-missing";
        }

        if (!request.OperatorConfirmed)
        {
            return "run-guarded-win32-adapter-preflight-operator-confirmation-missing";
        }

        // An empty string is the single ready signal that Evaluate tests with IsNullOrWhiteSpace.
        return string.Empty;
    }

    /// <summary>
    /// Requires a non-empty map in which every dry-run step has a mapped action, both input paths
    /// are still reported disabled, and a non-blank ID is present with no stop reason. Example: 5
    /// steps with 5 mapped actions passes, while 5 with 4, or 0 with 0, fails.
    /// </summary>
    private static bool HasExecutableActionMap(RunDryRunActionMapEvidence? actionMap)
    {
        return actionMap is not null &&
               actionMap.CanReviewActionMap &&
               actionMap.DryRunStepCount > 0 &&
               actionMap.MappedActionCount == actionMap.DryRunStepCount &&
               actionMap.WinUiRealInputMustRemainDisabled &&
               actionMap.GuardedWin32AdapterMustRemainDisabled &&
               HasText(actionMap.EvidenceId) &&
               string.IsNullOrWhiteSpace(actionMap.StopReason);
    }

    /// <summary>
    /// Window bounds must lie inside the desktop, keep WinUI real input and the guarded adapter
    /// disabled, and carry an ID with no stop reason. A whitespace-only stop reason counts as none.
    /// </summary>
    private static bool HasWindowBoundsEvidence(RunWindowBoundsEvidence? evidence)
    {
        return evidence is not null &&
               evidence.CanReviewWindowBounds &&
               evidence.WindowBoundsInsideDesktop &&
               evidence.WinUiRealInputMustRemainDisabled &&
               evidence.GuardedWin32AdapterMustRemainDisabled &&
               HasText(evidence.EvidenceId) &&
               string.IsNullOrWhiteSpace(evidence.StopReason);
    }

    /// <summary>
    /// The plan must be non-empty and every planned step executable. The mouse check here only
    /// needs the counts to match, so a rehearsal without mouse steps passes.
    /// </summary>
    private static bool HasExecutableActionRehearsal(RunDryRunActionRehearsalEvidence? evidence)
    {
        return evidence is not null &&
               evidence.CanExecuteRehearsal &&
               !evidence.WinUiStartCommandCanExecute &&
               evidence.WinUiRealInputMustRemainDisabled &&
               evidence.GuardedWin32AdapterMustRemainDisabled &&
               evidence.PlannedStepCount > 0 &&
               evidence.ExecutableStepCount == evidence.PlannedStepCount &&
               evidence.MouseTargetPointCount == evidence.MouseStepCount &&
               HasText(evidence.EvidenceId) &&
               string.IsNullOrWhiteSpace(evidence.StopReason);
    }

    /// <summary>
    /// Produces 29 lines in a fixed order, and the four after the first are constant text. Counts
    /// are formatted with the invariant culture as executed or mapped over total, for example 3/4,
    /// and blank IDs or stop reasons show as (unknown). Changing any wording changes every evidence
    /// ID derived from these lines.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        bool canRequest,
        bool productionCutoverReviewReady,
        bool rehearsalReady,
        bool rehearsalOnly,
        bool realInputSent,
        bool dryRunActionMapComplete,
        bool dryRunActionMapWindowBoundsReady,
        bool windowBoundsEvidenceReady,
        bool dryRunActionRehearsalReady,
        bool dryRunActionRehearsalBoundsReady,
        RunDryRunActionMapEvidence? actionMap,
        RunDryRunActionRehearsalEvidence? actionRehearsal,
        RunWindowBoundsEvidence? windowBoundsEvidence,
        RunGuardedWin32AdapterPreflightRequest request,
        string stopReason)
    {
        return new[]
        {
            $"Guarded Win32 adapter preflight: {(canRequest ? "Ready" : "Blocked")}",
            "Guarded adapter pilot: Disabled",
            "Start command: Disabled",
            "Real input: Disabled",
            "Guarded Win32 adapter: Disabled",
            $"Production cutover review: {(productionCutoverReviewReady ? "Ready" : "Blocked")}",
            $"Rehearsal executor: {(rehearsalReady ? "Ready" : "Blocked")}",
            $"Rehearsal only: {FormatYesNo(rehearsalOnly)}",
            $"Real input sent: {FormatYesNo(realInputSent)}",
            $"Dry-run action map: {(dryRunActionMapComplete ? "Complete" : "Missing")}",
            $"Dry-run action map evidence: {FormatUnknown(actionMap?.EvidenceId ?? string.Empty)}",
            $"Dry-run action map items: {(actionMap?.MappedActionCount ?? 0).ToString(CultureInfo.InvariantCulture)}/{(actionMap?.DryRunStepCount ?? 0).ToString(CultureInfo.InvariantCulture)}",
            $"Dry-run action map window bounds: {(dryRunActionMapWindowBoundsReady ? "Ready" : "Missing")}",
            $"Dry-run action rehearsal: {(dryRunActionRehearsalReady ? "Ready" : "Blocked")}",
            $"Dry-run action rehearsal evidence: {FormatUnknown(actionRehearsal?.EvidenceId ?? string.Empty)}",
            $"Dry-run action rehearsal steps: {(actionRehearsal?.ExecutableStepCount ?? 0).ToString(CultureInfo.InvariantCulture)}/{(actionRehearsal?.PlannedStepCount ?? 0).ToString(CultureInfo.InvariantCulture)}",
            $"Dry-run action rehearsal mouse target points: {(actionRehearsal?.MouseTargetPointCount ?? 0).ToString(CultureInfo.InvariantCulture)}/{(actionRehearsal?.MouseStepCount ?? 0).ToString(CultureInfo.InvariantCulture)}",
            $"Dry-run action rehearsal bounds: {(dryRunActionRehearsalBoundsReady ? "Ready" : "Missing")}",
            $"Dry-run action rehearsal stop reason: {FormatUnknown(actionRehearsal?.StopReason ?? string.Empty)}",
            $"Operator-machine window bounds evidence: {(windowBoundsEvidenceReady ? "Ready" : "Missing")}",
            $"Operator-machine window bounds evidence ID: {FormatUnknown(windowBoundsEvidence?.EvidenceId ?? string.Empty)}",
            $"Operator-machine window bounds stop reason: {FormatUnknown(windowBoundsEvidence?.StopReason ?? string.Empty)}",
            $"Adapter implementation reviewed: {FormatYesNo(request.AdapterImplementationReviewed)}",
            $"Dry-run action mapping reviewed: {FormatYesNo(request.DryRunActionMappingReviewed)}",
            $"Mouse safety reviewed: {FormatYesNo(request.MouseSafetyReviewed)}",
            $"Window target bounds reviewed: {FormatYesNo(request.WindowTargetBoundsReviewed)}",
            $"Rollback rehearsal reviewed: {FormatYesNo(request.RollbackRehearsalReviewed)}",
            $"Operator confirmed: {FormatYesNo(request.OperatorConfirmed)}",
            $"Stop reason: {(string.IsNullOrWhiteSpace(stopReason) ? "(none)" : stopReason)}"
        };
    }

    /// <summary>
    /// Joins the five upstream IDs (empty when null), the ready flag as True or False, the stop
    /// reason and the checklist joined by semicolons, putting a pipe between fields. The text is
    /// then passed to RunEvidenceIdHash.Create with the prefix and the value 12.
    /// </summary>
    private static string CreateEvidenceId(
        string? productionEvidenceId,
        string? rehearsalEvidenceId,
        string? actionMapEvidenceId,
        string? actionRehearsalEvidenceId,
        string? windowBoundsEvidenceId,
        bool canRequest,
        string stopReason,
        IReadOnlyList<string> checklistLines)
    {
        var sourceText = string.Join("|", new[]
        {
            productionEvidenceId ?? string.Empty,
            rehearsalEvidenceId ?? string.Empty,
            actionMapEvidenceId ?? string.Empty,
            actionRehearsalEvidenceId ?? string.Empty,
            windowBoundsEvidenceId ?? string.Empty,
            canRequest.ToString(CultureInfo.InvariantCulture),
            stopReason ?? string.Empty,
            string.Join(";", checklistLines)
        });
        return RunEvidenceIdHash.Create(EvidenceIdPrefix, sourceText, 12);
    }

    private static string FormatYesNo(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Treats null, empty and whitespace-only text alike as missing.
    /// </summary>
    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Shows blank values as (unknown) so checklist lines never end with an empty field.
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}
