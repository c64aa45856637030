/*
 * Defines two immutable data types for the manual cutover approval step. The first is a request
 * that bundles an evidence manifest, a cutover safety review and a reported cutover-command flag.
 * The second is a review result carrying readiness flags, evidence IDs, missing keys, checklist
 * lines, a message, an evidence ID and a stop reason. Neither type computes anything: each only
 * stores what its constructor receives, so the code that fills a review decides what every value
 * means.
 */
using System;
using System.Collections.Generic;

namespace DradeRen.Core.Migration;

/// <summary>
/// Carries the inputs as given. The constructor stores the manifest and the safety review without
/// null checks, and the flag records what was reported, not whether the command can run.
/// </summary>
public sealed class WinUiMigrationManualApprovalReviewRequest
{
    public WinUiMigrationManualApprovalReviewRequest(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationCutoverSafetyReview cutoverSafetyReview,
        bool winUiProductionCutoverCommandReportedEnabled)
    {
        Manifest = manifest;
        CutoverSafetyReview = cutoverSafetyReview;
        WinUiProductionCutoverCommandReportedEnabled = winUiProductionCutoverCommandReportedEnabled;
    }

    public WinUiMigrationEvidenceManifest Manifest { get; }

    public WinUiMigrationCutoverSafetyReview CutoverSafetyReview { get; }

    public bool WinUiProductionCutoverCommandReportedEnabled { get; }
}

/// <summary>
/// Every property is get-only and set once in the constructor, so a review cannot change after it
/// is built.
/// </summary>
public sealed class WinUiMigrationManualApprovalReview
{
    /// <summary>
    /// No flag is derived from the others here; the code that builds the review supplies each
    /// boolean, and they are stored exactly as passed.
    /// </summary>
    public WinUiMigrationManualApprovalReview(
        bool canRequestManualCutoverApprovalReview,
        bool manifestReady,
        bool cutoverSafetyReviewReady,
        bool rollbackPlanReviewed,
        bool rollbackPlanEvidencePathComplete,
        bool rollbackPlanEvidenceIdComplete,
        bool operatorSignOffRecorded,
        bool operatorSignOffEvidencePathComplete,
        bool operatorSignOffEvidenceIdComplete,
        bool winUiProductionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool winUiProductionCutoverCommandCanExecute,
        bool winUiProductionCutoverCommandMustRemainDisabled,
        bool requiresFutureProductionCutoverSwitch,
        string manifestEvidenceId,
        string cutoverSafetyEvidenceId,
        string rollbackPlanEvidenceId,
        string operatorSignOffEvidenceId,
        IReadOnlyList<string> missingManualApprovalKeys,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        CanRequestManualCutoverApprovalReview = canRequestManualCutoverApprovalReview;
        ManifestReady = manifestReady;
        CutoverSafetyReviewReady = cutoverSafetyReviewReady;
        RollbackPlanReviewed = rollbackPlanReviewed;
        RollbackPlanEvidencePathComplete = rollbackPlanEvidencePathComplete;
        RollbackPlanEvidenceIdComplete = rollbackPlanEvidenceIdComplete;
        OperatorSignOffRecorded = operatorSignOffRecorded;
        OperatorSignOffEvidencePathComplete = operatorSignOffEvidencePathComplete;
        OperatorSignOffEvidenceIdComplete = operatorSignOffEvidenceIdComplete;
        WinUiProductionWritesRemainDisabled = winUiProductionWritesRemainDisabled;
        WinUiRealInputRemainsDisabled = winUiRealInputRemainsDisabled;
        WinUiProductionCutoverCommandCanExecute = winUiProductionCutoverCommandCanExecute;
        WinUiProductionCutoverCommandMustRemainDisabled = winUiProductionCutoverCommandMustRemainDisabled;
        RequiresFutureProductionCutoverSwitch = requiresFutureProductionCutoverSwitch;
        // Null strings become empty strings, so readers can compare or display the evidence IDs,
        // message and stop reason without null checks.
        ManifestEvidenceId = manifestEvidenceId ?? string.Empty;
        CutoverSafetyEvidenceId = cutoverSafetyEvidenceId ?? string.Empty;
        RollbackPlanEvidenceId = rollbackPlanEvidenceId ?? string.Empty;
        OperatorSignOffEvidenceId = operatorSignOffEvidenceId ?? string.Empty;
        // Null lists become empty arrays; a non-null list is kept as the same reference that was
        // passed in.
        MissingManualApprovalKeys = missingManualApprovalKeys ?? Array.Empty<string>();
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanRequestManualCutoverApprovalReview { get; }

    public bool ManifestReady { get; }

    public bool CutoverSafetyReviewReady { get; }

    public bool RollbackPlanReviewed { get; }

    public bool RollbackPlanEvidencePathComplete { get; }

    public bool RollbackPlanEvidenceIdComplete { get; }

    public bool OperatorSignOffRecorded { get; }

    public bool OperatorSignOffEvidencePathComplete { get; }

    public bool OperatorSignOffEvidenceIdComplete { get; }

    public bool WinUiProductionWritesRemainDisabled { get; }

    public bool WinUiRealInputRemainsDisabled { get; }

    public bool WinUiProductionCutoverCommandCanExecute { get; }

    public bool WinUiProductionCutoverCommandMustRemainDisabled { get; }

    public bool RequiresFutureProductionCutoverSwitch { get; }

    public string ManifestEvidenceId { get; }

    public string CutoverSafetyEvidenceId { get; }

    public string RollbackPlanEvidenceId { get; }

    public string OperatorSignOffEvidenceId { get; }

    public IReadOnlyList<string> MissingManualApprovalKeys { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}
