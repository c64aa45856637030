namespace DradeRen.Core.DREdit;

public interface IDREditSaveCutoverApprovalService
{
    DREditSaveCutoverApprovalEvidence Evaluate(DREditSaveCutoverApprovalRequest request);
}
