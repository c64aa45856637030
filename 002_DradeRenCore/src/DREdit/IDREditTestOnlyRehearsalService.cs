namespace DradeRen.Core.DREdit;

public interface IDREditTestOnlyRehearsalService
{
    DREditTestOnlyRehearsalEvidence Run(DREditTestOnlyRehearsalRequest request);
}
