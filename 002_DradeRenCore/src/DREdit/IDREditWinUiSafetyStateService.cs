namespace DradeRen.Core.DREdit;

public interface IDREditWinUiSafetyStateService
{
    DREditWinUiSafetyState Evaluate(DREditWinUiSafetyStateRequest request);
}
