/*
 * Holds the outcome of a pilot comparison as an immutable snapshot. It carries completion and
 * cutover-request flags, the WinUI start and real-input guard flags, readiness and evidence-match
 * flags for each source, comparison and review flags, source evidence IDs, difference and summary
 * lines, a message, its own evidence ID and a stop reason. The constructor is its only logic: it
 * copies each argument into a get-only property, replacing null strings with empty strings and
 * null line lists with an empty array, so consumers can read every member without null checks.
 */
using System;
using System.Collections.Generic;

namespace DradeRen.Core.Run;

public sealed class RunPilotComparisonEvidence
{
    /// <summary>
    /// Arguments are positional and most are bool, so swapping two of them still compiles. Keep
    /// each caller's argument order aligned with this parameter list.
    /// </summary>
    public RunPilotComparisonEvidence(
        bool canCompletePilotComparison,
        bool canRequestProductionCutover,
        bool requiresFutureProductionCutoverSwitch,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool pilotReadinessReady,
        bool winUiReadinessReady,
        bool lineCaptureReady,
        bool lineCaptureEvidenceMatches,
        bool environmentReady,
        bool environmentEvidenceMatches,
        bool rehearsalReady,
        bool rehearsalEvidenceMatches,
        bool friendListCompared,
        bool dryRunPlanCompared,
        bool environmentCompared,
        bool actionLogCompared,
        bool noBlockingDifferences,
        bool rollbackReviewed,
        bool operatorConfirmed,
        string? pilotReadinessEvidenceId,
        string? winUiReadinessEvidenceId,
        string? lineCaptureGateEvidenceId,
        string? environmentMatrixEvidenceId,
        string? rehearsalEvidenceId,
        IReadOnlyList<string>? differenceLines,
        IReadOnlyList<string>? summaryLines,
        string? message,
        string? evidenceId,
        string? stopReason)
    {
        CanCompletePilotComparison = canCompletePilotComparison;
        CanRequestProductionCutover = canRequestProductionCutover;
        RequiresFutureProductionCutoverSwitch = requiresFutureProductionCutoverSwitch;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        PilotReadinessReady = pilotReadinessReady;
        WinUiReadinessReady = winUiReadinessReady;
        LineCaptureReady = lineCaptureReady;
        LineCaptureEvidenceMatches = lineCaptureEvidenceMatches;
        EnvironmentReady = environmentReady;
        EnvironmentEvidenceMatches = environmentEvidenceMatches;
        RehearsalReady = rehearsalReady;
        RehearsalEvidenceMatches = rehearsalEvidenceMatches;
        FriendListCompared = friendListCompared;
        DryRunPlanCompared = dryRunPlanCompared;
        EnvironmentCompared = environmentCompared;
        ActionLogCompared = actionLogCompared;
        NoBlockingDifferences = noBlockingDifferences;
        RollbackReviewed = rollbackReviewed;
        OperatorConfirmed = operatorConfirmed;
        // Absent evidence IDs become empty strings, so callers can test them with
        // string.IsNullOrEmpty or a plain comparison with string.Empty.
        PilotReadinessEvidenceId = pilotReadinessEvidenceId ?? string.Empty;
        WinUiReadinessEvidenceId = winUiReadinessEvidenceId ?? string.Empty;
        LineCaptureGateEvidenceId = lineCaptureGateEvidenceId ?? string.Empty;
        EnvironmentMatrixEvidenceId = environmentMatrixEvidenceId ?? string.Empty;
        RehearsalEvidenceId = rehearsalEvidenceId ?? string.Empty;
        // A null list becomes the shared empty array. A non-null list is stored by reference as
        // given, so later changes the caller makes to a mutable list show through this property.
        DifferenceLines = differenceLines ?? Array.Empty<string>();
        SummaryLines = summaryLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanCompletePilotComparison { get; }

    public bool CanRequestProductionCutover { get; }

    public bool RequiresFutureProductionCutoverSwitch { get; }

    public bool WinUiStartCommandCanExecute { get; }

    public bool WinUiRealInputMustRemainDisabled { get; }

    public bool PilotReadinessReady { get; }

    public bool WinUiReadinessReady { get; }

    public bool LineCaptureReady { get; }

    public bool LineCaptureEvidenceMatches { get; }

    public bool EnvironmentReady { get; }

    public bool EnvironmentEvidenceMatches { get; }

    public bool RehearsalReady { get; }

    public bool RehearsalEvidenceMatches { get; }

    public bool FriendListCompared { get; }

    public bool DryRunPlanCompared { get; }

    public bool EnvironmentCompared { get; }

    public bool ActionLogCompared { get; }

    public bool NoBlockingDifferences { get; }

    public bool RollbackReviewed { get; }

    public bool OperatorConfirmed { get; }

    public string PilotReadinessEvidenceId { get; }

    public string WinUiReadinessEvidenceId { get; }

    public string LineCaptureGateEvidenceId { get; }

    public string EnvironmentMatrixEvidenceId { get; }

    public string RehearsalEvidenceId { get; }

    /// <summary>
    /// Empty rather than null when the constructor received null, so it can be enumerated directly.
    /// </summary>
    public IReadOnlyList<string> DifferenceLines { get; }

    /// <summary>
    /// Follows the same rule as DifferenceLines: a null argument is read back as an empty list.
    /// </summary>
    public IReadOnlyList<string> SummaryLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}
