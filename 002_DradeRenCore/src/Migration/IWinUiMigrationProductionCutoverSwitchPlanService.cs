/*
 * Declares one evaluation that maps a cutover switch plan request to a switch plan.
 */
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationProductionCutoverSwitchPlanService
{
    WinUiMigrationProductionCutoverSwitchPlan Evaluate(WinUiMigrationProductionCutoverSwitchPlanRequest request);
}
