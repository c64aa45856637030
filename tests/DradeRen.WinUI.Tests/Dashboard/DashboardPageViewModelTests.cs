/*
 * Checks that the dashboard state built with the real status service reports the safe beta state
 * and waits for operator machine evidence.
 */
using DradeRen.WinUI.ViewModels;
using Xunit;

namespace DradeRen.WinUI.Tests.Dashboard;

public sealed class DashboardPageViewModelTests
{
    [Fact]
    public void StatusShowsTheSafeBetaStateAndWaitsForOperatorMachineEvidence()
    {
        // The real status service reads this machine's default evidence folders, which hold none.
        var state = new DashboardPageViewModel().CreateState();

        // Both production writes and the cutover command appear as disabled in the safety summary.
        Assert.True(state.IsSafeForBetaReview);
        Assert.True(state.RequiresOperatorMachineEvidence);
        Assert.Contains("Production writes: Disabled", state.SafetySummary);
        Assert.Contains("Production cutover command: Disabled", state.SafetySummary);
        Assert.Contains(state.PendingEvidenceItems, item => item.Contains("Operator handoff sign-off"));
        Assert.Contains(state.OperatorMachineEvidenceStatusItems, item => item.Contains("Environment smoke matrix"));
    }
}
