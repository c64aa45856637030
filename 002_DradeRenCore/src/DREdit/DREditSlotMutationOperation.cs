namespace DradeRen.Core.DREdit;

/// <summary>
/// The edit applied to one slot's RGB bytes. None marks a result that never reached a mutation.
/// </summary>
public enum DREditSlotMutationOperation
{
    None,
    InvertRgb,
    FillRgb,
    ImportRgb
}
