namespace DradeRen.Core.DREdit;

public interface IDREditSaveCutoverApprovalUiStateService
{
    DREditSaveCutoverApprovalUiState Evaluate(DREditSaveCutoverApprovalUiRequest request);
}
