namespace DradeRen.Core.DREdit;

public interface IDREditProductionSaveEnablementService
{
    DREditProductionSaveEnablementEvidence Evaluate(
        DREditRepresentativeSampleParityReport representativeReport,
        DREditMutationParityEvidence mutationParity,
        DREditControlledSaveResult dryRunResult,
        DREditControlledSaveResult writeRehearsalResult,
        DREditRollbackRehearsalEvidence rollbackRehearsal);
}
