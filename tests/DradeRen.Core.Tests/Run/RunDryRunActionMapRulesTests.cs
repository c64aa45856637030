/*
 * Runs a two-step dry run through the action-map service twice, changing only the first step's
 * status. A skipped step still lets the map be reviewed, with no per-item stop reasons. A blocked
 * step marks the map as blocking and gives both the map and that item their own stop reasons.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Line;
using DradeRen.Core.Run;
using Xunit;

namespace DradeRen.Core.Tests.Run;

public sealed class RunDryRunActionMapRulesTests
{
    [Fact]
    public void SkippedStepsAreMappedForReviewButABlockedStepBlocksTheMap()
    {
        // The second step is always Succeeded, so any difference between the two maps comes from
        // selectStatus alone.
        RunDryRunActionMapEvidence Map(AutomationActionStatus selectStatus) =>
            new RunDryRunActionMapService().Evaluate(new RunDryRunActionMapRequest(new LineDryRunResult(
                true,
                "plan",
                new[] { "A" },
                new[]
                {
                    new LineDryRunStep(1, "Select category A", selectStatus, "would click"),
                    new LineDryRunStep(2, "Stop before input", AutomationActionStatus.Succeeded, "stop"),
                },
                Array.Empty<ActionLogEntry>())));

        var skipped = Map(AutomationActionStatus.Skipped);
        var blocked = Map(AutomationActionStatus.Blocked);

        // The map's stop reason is the failure message, so a refused review shows why.
        Assert.True(skipped.CanReviewActionMap, skipped.StopReason);
        Assert.False(skipped.HasBlockingStep);
        Assert.All(skipped.Items, item => Assert.Empty(item.StopReason));
        Assert.False(blocked.CanReviewActionMap);
        Assert.True(blocked.HasBlockingStep);
        Assert.Equal("run-dry-run-action-map-blocking-step", blocked.StopReason);
        // Items[0] is the first step, the one whose status was set to Blocked.
        Assert.Equal("dry-run-step-blocked", blocked.Items[0].StopReason);
    }
}
