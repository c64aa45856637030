/*
 * Declares one evaluation that combines an evidence manifest and its gap report into a field
 * evidence collection plan.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationFieldEvidenceCollectionPlanService
{
    WinUiMigrationFieldEvidenceCollectionPlan Evaluate(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationEvidenceGapReport gapReport);
}
