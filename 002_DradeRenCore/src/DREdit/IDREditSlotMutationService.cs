namespace DradeRen.Core.DREdit;

public interface IDREditSlotMutationService
{
    DREditSlotMutationResult Mutate(DREditSlotMutationRequest request);
}
