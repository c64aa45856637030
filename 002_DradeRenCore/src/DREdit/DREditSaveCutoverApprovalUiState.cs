/*
 * Turns the state of the cutover review controls into an approval request and runs the approval
 * service on it. It then reports which controls the UI should enable and how the save command
 * stands. A backup or restore-preview path is forwarded only after the user has marked it
 * reviewed, so unreviewed items block approval through the service's own path checks. Control
 * enablement is gated on the same production-enablement check the service uses.
 */
namespace DradeRen.Core.DREdit;

/// <summary>
/// Raw state of the UI review controls. Null paths become empty strings, as in the approval
/// request.
/// </summary>
public sealed class DREditSaveCutoverApprovalUiRequest
{
    public DREditSaveCutoverApprovalUiRequest(
        DREditProductionSaveEnablementEvidence? enablementEvidence,
        string? samplePath,
        string? backupPath,
        string? restorePreviewPath,
        bool evidenceIdsReviewed,
        bool backupPathReviewed,
        bool restorePreviewReviewed,
        bool sampleAllowlisted,
        bool operatorConfirmed)
    {
        EnablementEvidence = enablementEvidence;
        SamplePath = samplePath ?? string.Empty;
        BackupPath = backupPath ?? string.Empty;
        RestorePreviewPath = restorePreviewPath ?? string.Empty;
        EvidenceIdsReviewed = evidenceIdsReviewed;
        BackupPathReviewed = backupPathReviewed;
        RestorePreviewReviewed = restorePreviewReviewed;
        SampleAllowlisted = sampleAllowlisted;
        OperatorConfirmed = operatorConfirmed;
    }

    public DREditProductionSaveEnablementEvidence? EnablementEvidence { get; }

    public string SamplePath { get; }

    public string BackupPath { get; }

    public string RestorePreviewPath { get; }

    public bool EvidenceIdsReviewed { get; }

    public bool BackupPathReviewed { get; }

    public bool RestorePreviewReviewed { get; }

    public bool SampleAllowlisted { get; }

    public bool OperatorConfirmed { get; }
}

/// <summary>
/// UI-facing result: the approval evidence plus one enable flag per review control and the
/// save-command state. The constructor rejects a null approval.
/// </summary>
public sealed class DREditSaveCutoverApprovalUiState
{
    public DREditSaveCutoverApprovalUiState(
        DREditSaveCutoverApprovalEvidence approvalEvidence,
        bool evidenceIdsReviewEnabled,
        bool backupPathReviewEnabled,
        bool restorePreviewReviewEnabled,
        bool sampleAllowlistEnabled,
        bool operatorConfirmationEnabled,
        bool allApprovalControlsReviewed,
        bool winUiSaveCommandCanExecute,
        bool winUiSaveCommandMustRemainDisabled,
        string message)
    {
        ApprovalEvidence = approvalEvidence ?? throw new ArgumentNullException(nameof(approvalEvidence));
        EvidenceIdsReviewEnabled = evidenceIdsReviewEnabled;
        BackupPathReviewEnabled = backupPathReviewEnabled;
        RestorePreviewReviewEnabled = restorePreviewReviewEnabled;
        SampleAllowlistEnabled = sampleAllowlistEnabled;
        OperatorConfirmationEnabled = operatorConfirmationEnabled;
        AllApprovalControlsReviewed = allApprovalControlsReviewed;
        WinUiSaveCommandCanExecute = winUiSaveCommandCanExecute;
        WinUiSaveCommandMustRemainDisabled = winUiSaveCommandMustRemainDisabled;
        Message = message ?? string.Empty;
    }

    public DREditSaveCutoverApprovalEvidence ApprovalEvidence { get; }

    public bool EvidenceIdsReviewEnabled { get; }

    public bool BackupPathReviewEnabled { get; }

    public bool RestorePreviewReviewEnabled { get; }

    public bool SampleAllowlistEnabled { get; }

    public bool OperatorConfirmationEnabled { get; }

    public bool AllApprovalControlsReviewed { get; }

    public bool WinUiSaveCommandCanExecute { get; }

    public bool WinUiSaveCommandMustRemainDisabled { get; }

    public string Message { get; }
}

public sealed class DREditSaveCutoverApprovalUiStateService : IDREditSaveCutoverApprovalUiStateService
{
    /// <summary>
    /// Approval evaluator used for every call. The parameterless constructor supplies
    /// DREditSaveCutoverApprovalService.
    /// </summary>
    private readonly IDREditSaveCutoverApprovalService approvalService;

    public DREditSaveCutoverApprovalUiStateService()
        : this(new DREditSaveCutoverApprovalService())
    {
    }

    public DREditSaveCutoverApprovalUiStateService(IDREditSaveCutoverApprovalService approvalService)
    {
        this.approvalService = approvalService ?? throw new ArgumentNullException(nameof(approvalService));
    }

    /// <summary>
    /// Computes the control enablement from the request, then delegates the approval decision to
    /// the injected service. The message and the reviewed flag come from that service's result.
    /// </summary>
    public DREditSaveCutoverApprovalUiState Evaluate(DREditSaveCutoverApprovalUiRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // This is the same two-flag enablement check the approval service applies, so controls
        // unlock on the same condition that clears its first two gates.
        var productionEnablementPassed = request.EnablementEvidence?.CanEnableProductionSave == true
            && request.EnablementEvidence.WinUiSaveCommandMustRemainDisabledUntilCutover;
        // Each path-based control is enabled only once enablement has passed and its path has
        // non-blank text.
        var sampleAllowlistEnabled = productionEnablementPassed && HasText(request.SamplePath);
        var backupPathReviewEnabled = productionEnablementPassed && HasText(request.BackupPath);
        var restorePreviewReviewEnabled = productionEnablementPassed && HasText(request.RestorePreviewPath);
        // An unreviewed backup or restore path is sent as empty. For example, with
        // BackupPathReviewed false and a backup path set, the service sees no backup path. If the
        // earlier gates pass, it stops with the backup-path-missing code. BackupPathReviewed
        // reaches the service only this way.
        var approval = approvalService.Evaluate(new DREditSaveCutoverApprovalRequest(
            request.EnablementEvidence,
            request.SamplePath,
            request.BackupPathReviewed ? request.BackupPath : string.Empty,
            request.RestorePreviewReviewed ? request.RestorePreviewPath : string.Empty,
            request.EvidenceIdsReviewed,
            request.SampleAllowlisted,
            request.OperatorConfirmed,
            request.RestorePreviewReviewed));
        // With DREditSaveCutoverApprovalService this is always true, because that service returns
        // false and true for the two flags. An injected service may differ.
        var saveCommandMustRemainDisabled = !approval.WinUiSaveCommandCanExecute
            && approval.RequiresFutureProductionWriteSwitch;
        // On approval the UI shows its own text. Otherwise it shows the service's blocked message,
        // which includes the stop reason.
        var message = approval.CanApproveCutover
            ? "All DREdit save cutover approvals are present. WinUI production Save remains disabled until a future production-write switch."
            : approval.Message;

        // The operator confirmation control follows the sample-allowlist enablement, so it unlocks
        // only when enablement has passed and a sample path is present.
        return new DREditSaveCutoverApprovalUiState(
            approval,
            evidenceIdsReviewEnabled: productionEnablementPassed,
            backupPathReviewEnabled: productionEnablementPassed && backupPathReviewEnabled,
            restorePreviewReviewEnabled: productionEnablementPassed && restorePreviewReviewEnabled,
            sampleAllowlistEnabled: productionEnablementPassed && sampleAllowlistEnabled,
            operatorConfirmationEnabled: productionEnablementPassed && sampleAllowlistEnabled,
            allApprovalControlsReviewed: approval.CanApproveCutover,
            winUiSaveCommandCanExecute: approval.WinUiSaveCommandCanExecute,
            winUiSaveCommandMustRemainDisabled: saveCommandMustRemainDisabled,
            message: message);
    }

    /// <summary>
    /// Same blank test as the approval service: null, empty and whitespace count as no text.
    /// </summary>
    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }
}
