/*
 * Decides whether a real-execution request may go ahead and, if it may, hands it to an optional
 * input adapter. It then packs every readiness flag, count and identifier into an immutable
 * result. Evaluate derives readiness from the switch evidence and the dry-run plan, then picks a
 * stop reason and a message. It calls the adapter only when both are ready, real input is allowed
 * and an adapter was supplied; every other outcome is a rehearsal or a block. The same fields feed
 * an evidence id hashed with SHA-256, so identical inputs give identical ids.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Line;

namespace DradeRen.Core.Run;

public sealed class RunRealExecutionService : IRunRealExecutionService
{
    /// <summary>
    /// Put in front of the 16 hex characters taken from the hash. The switch service uses a
    /// different prefix, so the two kinds of id can be told apart.
    /// </summary>
    private const string EvidenceIdPrefix = "run-real-execution-";
    /// <summary>
    /// Source label on the single log entry this service creates itself; entries from the adapter
    /// are appended unchanged.
    /// </summary>
    private const string SourceName = "RunRealExecution";
    /// <summary>
    /// Optional. When it is null, a request that allows real input still resolves to the
    /// input-adapter-missing stop reason, and no input is sent.
    /// </summary>
    private readonly IRunRealInputAdapter? inputAdapter;

    public RunRealExecutionService(IRunRealInputAdapter? inputAdapter = null)
    {
        this.inputAdapter = inputAdapter;
    }

    /// <summary>
    /// Returns a result for every non-null request instead of throwing on blocked state; callers
    /// read CanInvokeCoreExecution, RealInputSent and StopReason to learn what happened.
    /// </summary>
    public RunRealExecutionResult Evaluate(RunRealExecutionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var switchEvidence = request.SwitchEvidence;
        var dryRunPlan = request.DryRunPlan;
        var dryRunActionMapEvidence = request.DryRunActionMapEvidence;
        var dryRunActionRehearsalEvidence = request.DryRunActionRehearsalEvidence;
        // Switch evidence counts as ready only when it is present and its CanEnableRealExecution
        // flag is true; a null evidence object yields false through the null-conditional.
        var switchEvidenceReady = switchEvidence?.CanEnableRealExecution is true;
        // A plan is ready only if it succeeded and has at least one step, so a successful plan
        // with zero steps is treated as blocked.
        var dryRunReady = dryRunPlan is { IsSuccess: true, Steps.Count: > 0 };
        // The action-map and rehearsal readiness flags are reported and hashed, but they do not
        // feed canInvokeCoreExecution in this method.
        var dryRunActionMapReady = dryRunActionMapEvidence?.CanReviewActionMap is true;
        var dryRunActionRehearsalReady = dryRunActionRehearsalEvidence?.CanExecuteRehearsal is true;
        // This is the default, computed before any adapter call. When both gates pass it already
        // reads rehearsal-only or input-adapter-missing, and it is replaced by the adapter's
        // outcome if the adapter runs.
        var stopReason = ResolveStopReason(switchEvidence, switchEvidenceReady, dryRunPlan, dryRunReady, request.AllowRealInput);
        var canInvokeCoreExecution = switchEvidenceReady && dryRunReady;
        // A rehearsal means the gates passed but the caller did not allow real input; a blocked
        // request is never a rehearsal.
        var isRehearsal = canInvokeCoreExecution && request.AllowRealInput is false;
        var realInputSent = false;
        // Records the installed adapter's name even when the adapter is not called, so a rehearsal
        // still shows which adapter is present.
        var inputAdapterName = inputAdapter?.AdapterName ?? string.Empty;
        var inputAdapterMessage = string.Empty;
        var inputAdapterStopReason = string.Empty;
        var inputAdapterPlannedStepCount = 0;
        var inputAdapterExecutedStepCount = 0;
        var inputAdapterEvidenceId = string.Empty;
        var canSendRealInput = false;
        // Like stopReason, this is the pre-adapter default; it is overwritten by the adapter's
        // message when the adapter runs.
        var message = ResolveMessage(stopReason, canInvokeCoreExecution, request.AllowRealInput);
        RunRealInputAdapterResult? inputAdapterResult = null;

        // All five conditions must hold. The null checks on switchEvidence and dryRunPlan already
        // follow from the readiness flags, but they give the nullable analysis non-null values for
        // the request constructor.
        if (canInvokeCoreExecution && request.AllowRealInput && inputAdapter is not null && switchEvidence is not null && dryRunPlan is not null)
        {
            inputAdapterResult = inputAdapter.Execute(new RunRealInputAdapterRequest(
                switchEvidence,
                dryRunPlan,
                request.OperatorName,
                dryRunActionMapEvidence,
                dryRunActionRehearsalEvidence));
            // From here on, the adapter's result alone decides whether input could be sent and was
            // sent; this method never sets realInputSent by itself.
            canSendRealInput = inputAdapterResult.CanSendRealInput;
            realInputSent = inputAdapterResult.RealInputSent;
            inputAdapterName = inputAdapterResult.AdapterName;
            inputAdapterMessage = inputAdapterResult.Message;
            inputAdapterStopReason = inputAdapterResult.StopReason;
            inputAdapterPlannedStepCount = inputAdapterResult.PlannedStepCount;
            inputAdapterExecutedStepCount = inputAdapterResult.ExecutedStepCount;
            inputAdapterEvidenceId = inputAdapterResult.EvidenceId;
            // The adapter's outcome replaces the default stop reason;
            // ResolveInputAdapterStopReason shows how an empty reason is reached.
            stopReason = ResolveInputAdapterStopReason(inputAdapterResult);
            message = inputAdapterResult.Message;
        }
        else if (canInvokeCoreExecution && request.AllowRealInput is false && inputAdapter is not null)
        {
            inputAdapterMessage = "Input adapter is installed but not invoked in rehearsal mode. No mouse or keyboard input was sent.";
        }

        // Hashes the decision inputs and outcomes but no timestamp, so re-evaluating the same
        // inputs with the same adapter outcome reproduces the id.
        var evidenceId = CreateEvidenceId(
            switchEvidenceReady,
            dryRunReady,
            request.AllowRealInput,
            realInputSent,
            isRehearsal,
            switchEvidence?.EvidenceId ?? string.Empty,
            dryRunPlan?.Message ?? string.Empty,
            dryRunPlan?.Steps.Count ?? 0,
            dryRunPlan?.LogEntries.Count ?? 0,
            stopReason,
            inputAdapterName,
            inputAdapterStopReason,
            inputAdapterEvidenceId,
            inputAdapterExecutedStepCount,
            dryRunActionMapReady,
            dryRunActionMapEvidence?.EvidenceId ?? string.Empty,
            dryRunActionMapEvidence?.MappedActionCount ?? 0,
            dryRunActionMapEvidence?.StopReason ?? string.Empty,
            dryRunActionRehearsalReady,
            dryRunActionRehearsalEvidence?.EvidenceId ?? string.Empty,
            dryRunActionRehearsalEvidence?.ExecutableStepCount ?? 0,
            dryRunActionRehearsalEvidence?.StopReason ?? string.Empty);

        // Most values are copied through with the same null fallbacks used for the evidence id.
        // The bounds-ready flag is derived here: it is true only with rehearsal evidence whose
        // mouse step count is positive and equals its target point count. For example, 3 steps and
        // 3 points give true, 3 and 2 give false, and 0 and 0 give false.
        return new RunRealExecutionResult(
            canInvokeCoreExecution,
            canSendRealInput,
            switchEvidenceReady,
            dryRunReady,
            request.AllowRealInput,
            realInputSent,
            isRehearsal,
            message,
            switchEvidence?.EvidenceId ?? string.Empty,
            dryRunPlan?.Message ?? string.Empty,
            dryRunPlan?.Steps.Count ?? 0,
            dryRunPlan?.LogEntries.Count ?? 0,
            CreateLogEntries(message, evidenceId, stopReason, canInvokeCoreExecution, inputAdapterResult),
            evidenceId,
            stopReason,
            inputAdapterName,
            inputAdapterMessage,
            inputAdapterStopReason,
            inputAdapterPlannedStepCount,
            inputAdapterExecutedStepCount,
            inputAdapterEvidenceId,
            dryRunActionMapReady,
            dryRunActionMapEvidence?.EvidenceId ?? string.Empty,
            dryRunActionMapEvidence?.MappedActionCount ?? 0,
            dryRunActionMapEvidence?.StopReason ?? string.Empty,
            dryRunActionRehearsalReady,
            dryRunActionRehearsalEvidence?.EvidenceId ?? string.Empty,
            dryRunActionRehearsalEvidence?.ExecutableStepCount ?? 0,
            dryRunActionRehearsalEvidence?.PlannedStepCount ?? 0,
            dryRunActionRehearsalEvidence?.MouseTargetPointCount ?? 0,
            dryRunActionRehearsalEvidence?.MouseStepCount ?? 0,
            dryRunActionRehearsalEvidence is not null
                && dryRunActionRehearsalEvidence.MouseStepCount > 0
                && dryRunActionRehearsalEvidence.MouseTargetPointCount == dryRunActionRehearsalEvidence.MouseStepCount,
            dryRunActionRehearsalEvidence?.StopReason ?? string.Empty);
    }

    /// <summary>
    /// Prefers the adapter's own non-blank stop reason. Otherwise it returns empty only when the
    /// adapter both could send and did send input. Every other case gets the generic blocked
    /// reason, for example CanSendRealInput true with RealInputSent false.
    /// </summary>
    private static string ResolveInputAdapterStopReason(RunRealInputAdapterResult inputAdapterResult)
    {
        if (string.IsNullOrWhiteSpace(inputAdapterResult.StopReason) is false)
        {
            return inputAdapterResult.StopReason;
        }

        return inputAdapterResult.CanSendRealInput && inputAdapterResult.RealInputSent
            ? string.Empty
            : "run-real-execution-input-adapter-blocked";
    }

    /// <summary>
    /// Checks in a fixed order and returns the first failure: missing switch, blocked switch,
    /// missing plan, blocked plan. When all of them pass the result is never empty: it is
    /// rehearsal-only without real input and input-adapter-missing with it, and Evaluate overwrites
    /// the latter if an adapter runs.
    /// </summary>
    private static string ResolveStopReason(
        RunRealExecutionSwitchEvidence? switchEvidence,
        bool switchEvidenceReady,
        Core.Line.LineDryRunResult? dryRunPlan,
        bool dryRunReady,
        bool allowRealInput)
    {
        if (switchEvidence is null)
        {
            return "run-real-execution-switch-missing";
        }

        if (switchEvidenceReady is false)
        {
            return "run-real-execution-switch-blocked";
        }

        if (dryRunPlan is null)
        {
            return "run-real-execution-dry-run-missing";
        }

        if (dryRunReady is false)
        {
            return "run-real-execution-dry-run-blocked";
        }

        return allowRealInput is false
            ? "run-real-execution-rehearsal-only"
            : "run-real-execution-input-adapter-missing";
    }

    /// <summary>
    /// Message for the paths that do not call the adapter. The two ready cases are checked first
    /// because their stop reasons are not listed in the switch below.
    /// </summary>
    private static string ResolveMessage(string stopReason, bool canInvokeCoreExecution, bool allowRealInput)
    {
        if (canInvokeCoreExecution && allowRealInput is false)
        {
            return "Real execution executor contract is callable in rehearsal mode. No mouse or keyboard input was sent.";
        }

        if (canInvokeCoreExecution && allowRealInput)
        {
            // Reached when the gates pass and real input is allowed but Evaluate did not call an
            // adapter; when the adapter is called, this text is replaced by the adapter's message.
            return "Real execution was requested, but no WinUI input adapter is installed. No mouse or keyboard input was sent.";
        }

        // Any stop reason not listed falls to the generic blocked text.
        return stopReason switch
        {
            "run-real-execution-switch-missing" => "Real execution switch evidence is missing.",
            "run-real-execution-switch-blocked" => "Real execution switch evidence is blocked.",
            "run-real-execution-dry-run-missing" => "Dry-run execution plan is missing.",
            "run-real-execution-dry-run-blocked" => "Dry-run execution plan is blocked.",
            _ => "Real execution executor contract is blocked.",
        };
    }

    /// <summary>
    /// Builds the log with this evaluation's entry first, followed by the adapter's entries in
    /// their own order when the adapter ran.
    /// </summary>
    private static IReadOnlyList<ActionLogEntry> CreateLogEntries(
        string message,
        string evidenceId,
        string stopReason,
        bool canInvokeCoreExecution,
        RunRealInputAdapterResult? inputAdapterResult)
    {
        // The level reflects only the two gates, so a rehearsal or an adapter-blocked run still
        // logs at Ready.
        var level = canInvokeCoreExecution ? ActionLogLevel.Ready : ActionLogLevel.Blocked;
        var entries = new List<ActionLogEntry>
        {
            new(
                DateTimeOffset.UtcNow,
                level,
                SourceName,
                "Evaluate real execution contract",
                message,
                evidenceId,
                stopReason: stopReason),
        };

        if (inputAdapterResult is not null)
        {
            entries.AddRange(inputAdapterResult.LogEntries);
        }

        return entries;
    }

    /// <summary>
    /// The parameter order defines the hashed string; reordering or adding fields changes every id,
    /// so stored ids would stop matching re-evaluations.
    /// </summary>
    private static string CreateEvidenceId(
        bool switchEvidenceReady,
        bool dryRunReady,
        bool allowRealInput,
        bool realInputSent,
        bool isRehearsal,
        string switchEvidenceId,
        string dryRunMessage,
        int dryRunStepCount,
        int dryRunLogEntryCount,
        string stopReason,
        string inputAdapterName,
        string inputAdapterStopReason,
        string inputAdapterEvidenceId,
        int inputAdapterExecutedStepCount,
        bool dryRunActionMapReady,
        string dryRunActionMapEvidenceId,
        int dryRunActionMapItemCount,
        string dryRunActionMapStopReason,
        bool dryRunActionRehearsalReady,
        string dryRunActionRehearsalEvidenceId,
        int dryRunActionRehearsalExecutableStepCount,
        string dryRunActionRehearsalStopReason)
    {
        // Fields are joined with a pipe, with booleans as lowercase words and integers in
        // invariant culture, so the text and therefore the hash do not vary with the current
        // culture.
        var source = string.Join(
            "|",
            FormatBool(switchEvidenceReady),
            FormatBool(dryRunReady),
            FormatBool(allowRealInput),
            FormatBool(realInputSent),
            FormatBool(isRehearsal),
            switchEvidenceId,
            dryRunMessage,
            dryRunStepCount.ToString(CultureInfo.InvariantCulture),
            dryRunLogEntryCount.ToString(CultureInfo.InvariantCulture),
            stopReason,
            inputAdapterName,
            inputAdapterStopReason,
            inputAdapterEvidenceId,
            inputAdapterExecutedStepCount.ToString(CultureInfo.InvariantCulture),
            FormatBool(dryRunActionMapReady),
            dryRunActionMapEvidenceId,
            dryRunActionMapItemCount.ToString(CultureInfo.InvariantCulture),
            dryRunActionMapStopReason,
            FormatBool(dryRunActionRehearsalReady),
            dryRunActionRehearsalEvidenceId,
            dryRunActionRehearsalExecutableStepCount.ToString(CultureInfo.InvariantCulture),
            dryRunActionRehearsalStopReason);
        using var sha256 = SHA256.Create();
        // Only the first 8 of the 32 hash bytes are kept, each as two lowercase hex digits, giving
        // 16 characters after the prefix. For example, leading bytes 0x0a and 0xff start the
        // suffix with 0aff.
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(source));
        var builder = new StringBuilder(EvidenceIdPrefix.Length + 16);
        builder.Append(EvidenceIdPrefix);
        for (var index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Fixed lowercase text, whereas bool.ToString yields True and False.
    /// </summary>
    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }
}

/// <summary>
/// Immutable snapshot produced by the switch service; Evaluate above reads its ready flag and
/// EvidenceId. Strings are stored as passed, without the null-to-empty replacement that
/// RunRealExecutionResult applies.
/// </summary>
public sealed class RunRealExecutionSwitchEvidence
{
    public RunRealExecutionSwitchEvidence(
        bool canEnableRealExecution,
        bool winUiStartCommandCanExecute,
        bool inputCutoverApproved,
        bool explicitSwitchRequested,
        bool lineCaptureEvidenceBundleLoaded,
        bool environmentSmokeMatrixEvidenceLoaded,
        bool operatorAcknowledgedRollback,
        bool manualConfirmationMatches,
        bool requiresOperatorSupervision,
        string message,
        string inputCutoverApprovalEvidenceId,
        string readinessEvidenceId,
        string lineCaptureGateEvidenceId,
        string environmentMatrixEvidenceId,
        string evidenceId,
        string stopReason)
    {
        CanEnableRealExecution = canEnableRealExecution;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        InputCutoverApproved = inputCutoverApproved;
        ExplicitSwitchRequested = explicitSwitchRequested;
        LineCaptureEvidenceBundleLoaded = lineCaptureEvidenceBundleLoaded;
        EnvironmentSmokeMatrixEvidenceLoaded = environmentSmokeMatrixEvidenceLoaded;
        OperatorAcknowledgedRollback = operatorAcknowledgedRollback;
        ManualConfirmationMatches = manualConfirmationMatches;
        RequiresOperatorSupervision = requiresOperatorSupervision;
        Message = message;
        InputCutoverApprovalEvidenceId = inputCutoverApprovalEvidenceId;
        ReadinessEvidenceId = readinessEvidenceId;
        LineCaptureGateEvidenceId = lineCaptureGateEvidenceId;
        EnvironmentMatrixEvidenceId = environmentMatrixEvidenceId;
        EvidenceId = evidenceId;
        StopReason = stopReason;
    }

    public bool CanEnableRealExecution { get; }

    public bool WinUiStartCommandCanExecute { get; }

    public bool InputCutoverApproved { get; }

    public bool ExplicitSwitchRequested { get; }

    public bool LineCaptureEvidenceBundleLoaded { get; }

    public bool EnvironmentSmokeMatrixEvidenceLoaded { get; }

    public bool OperatorAcknowledgedRollback { get; }

    public bool ManualConfirmationMatches { get; }

    public bool RequiresOperatorSupervision { get; }

    public string Message { get; }

    public string InputCutoverApprovalEvidenceId { get; }

    public string ReadinessEvidenceId { get; }

    public string LineCaptureGateEvidenceId { get; }

    public string EnvironmentMatrixEvidenceId { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

/// <summary>
/// Input to the switch service. A null manual confirmation becomes empty, so the service's Trim
/// call always has a string, and an empty confirmation simply fails to match the phrase.
/// </summary>
public sealed class RunRealExecutionSwitchRequest
{
    public RunRealExecutionSwitchRequest(
        RunInputCutoverApprovalEvidence? inputCutoverApprovalEvidence,
        bool explicitSwitchRequested,
        bool lineCaptureEvidenceBundleLoaded,
        bool environmentSmokeMatrixEvidenceLoaded,
        bool operatorAcknowledgedRollback,
        string manualConfirmation)
    {
        InputCutoverApprovalEvidence = inputCutoverApprovalEvidence;
        ExplicitSwitchRequested = explicitSwitchRequested;
        LineCaptureEvidenceBundleLoaded = lineCaptureEvidenceBundleLoaded;
        EnvironmentSmokeMatrixEvidenceLoaded = environmentSmokeMatrixEvidenceLoaded;
        OperatorAcknowledgedRollback = operatorAcknowledgedRollback;
        ManualConfirmation = manualConfirmation ?? string.Empty;
    }

    public RunInputCutoverApprovalEvidence? InputCutoverApprovalEvidence { get; }

    public bool ExplicitSwitchRequested { get; }

    public bool LineCaptureEvidenceBundleLoaded { get; }

    public bool EnvironmentSmokeMatrixEvidenceLoaded { get; }

    public bool OperatorAcknowledgedRollback { get; }

    public string ManualConfirmation { get; }
}
