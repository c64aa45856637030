namespace DradeRen.Core.DREdit;

public interface IDREditControlledSaveService
{
    DREditControlledSaveResult Save(DREditControlledSaveRequest request);
}
