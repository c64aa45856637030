/*
 * Carries the inputs for a real execution attempt: switch evidence, a dry-run plan, whether real
 * input is allowed, an operator name and two optional pieces of dry-run action evidence. Only the
 * operator name is normalized, with null becoming empty.
 */
using DradeRen.Core.Line;

namespace DradeRen.Core.Run;

public sealed class RunRealExecutionRequest
{
    public RunRealExecutionRequest(
        RunRealExecutionSwitchEvidence switchEvidence,
        LineDryRunResult dryRunPlan,
        bool allowRealInput,
        string operatorName = "",
        RunDryRunActionMapEvidence? dryRunActionMapEvidence = null,
        RunDryRunActionRehearsalEvidence? dryRunActionRehearsalEvidence = null)
    {
        // The switch evidence and dry-run plan are stored as passed, with no null check.
        SwitchEvidence = switchEvidence;
        DryRunPlan = dryRunPlan;
        AllowRealInput = allowRealInput;
        OperatorName = operatorName ?? string.Empty;
        DryRunActionMapEvidence = dryRunActionMapEvidence;
        DryRunActionRehearsalEvidence = dryRunActionRehearsalEvidence;
    }

    public RunRealExecutionSwitchEvidence SwitchEvidence { get; }

    public LineDryRunResult DryRunPlan { get; }

    public bool AllowRealInput { get; }

    public string OperatorName { get; }

    /// <summary>
    /// Both action evidence values default to null when omitted.
    /// </summary>
    public RunDryRunActionMapEvidence? DryRunActionMapEvidence { get; }

    public RunDryRunActionRehearsalEvidence? DryRunActionRehearsalEvidence { get; }
}
