/*
 * An immutable record of one evaluated smoke matrix. It is the type that
 * IEnvironmentSmokeMatrixEvidenceService.Evaluate returns and the one that travels in
 * EnvironmentSmokeMatrixEvidenceFileResult. The constructor derives nothing and checks nothing.
 * Flags, counts and key lists are stored exactly as passed, and only nulls are replaced.
 */
namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// The evaluated environment smoke matrix: completeness per group, required case counts and keys,
/// and whether the capture and input gates must stay closed.
/// </summary>
public sealed class EnvironmentSmokeMatrixEvidence
{
    /// <summary>
    /// Nothing here ties the counts to the key lists or to each other. For example,
    /// FailedRequiredCaseCount need not equal FailedRequiredCaseKeys.Count, and the four required
    /// counts need not add up to RequiredCaseCount. Any such agreement comes only from whatever
    /// built the arguments.
    /// </summary>
    public EnvironmentSmokeMatrixEvidence(
        bool isReady,
        bool matrixComplete,
        bool dpiMatrixComplete,
        bool monitorMatrixComplete,
        bool permissionMatrixComplete,
        bool routeSmokeComplete,
        bool captureGateRequested,
        bool inputGateRequested,
        bool captureInputGateMustRemainClosed,
        int requiredCaseCount,
        int passedRequiredCaseCount,
        int failedRequiredCaseCount,
        int skippedRequiredCaseCount,
        int missingRequiredCaseCount,
        IReadOnlyList<EnvironmentSmokeMatrixCase> cases,
        IReadOnlyList<string> missingRequiredCaseKeys,
        IReadOnlyList<string> failedRequiredCaseKeys,
        IReadOnlyList<string> skippedRequiredCaseKeys,
        string message,
        string evidenceId,
        string stopReason)
    {
        IsReady = isReady;
        MatrixComplete = matrixComplete;
        DpiMatrixComplete = dpiMatrixComplete;
        MonitorMatrixComplete = monitorMatrixComplete;
        PermissionMatrixComplete = permissionMatrixComplete;
        RouteSmokeComplete = routeSmokeComplete;
        CaptureGateRequested = captureGateRequested;
        InputGateRequested = inputGateRequested;
        // This flag is stored as given and is not worked out from CaptureGateRequested or
        // InputGateRequested, so all three can be set independently.
        CaptureInputGateMustRemainClosed = captureInputGateMustRemainClosed;
        RequiredCaseCount = requiredCaseCount;
        PassedRequiredCaseCount = passedRequiredCaseCount;
        FailedRequiredCaseCount = failedRequiredCaseCount;
        SkippedRequiredCaseCount = skippedRequiredCaseCount;
        MissingRequiredCaseCount = missingRequiredCaseCount;
        // A null list becomes an empty array, so readers can enumerate every list without a null
        // check. A non-null list is kept as the same reference, not copied.
        Cases = cases ?? Array.Empty<EnvironmentSmokeMatrixCase>();
        MissingRequiredCaseKeys = missingRequiredCaseKeys ?? Array.Empty<string>();
        FailedRequiredCaseKeys = failedRequiredCaseKeys ?? Array.Empty<string>();
        SkippedRequiredCaseKeys = skippedRequiredCaseKeys ?? Array.Empty<string>();
        // Null strings become empty strings, so Message, EvidenceId and StopReason are never null.
        // An empty StopReason cannot be told apart from a null one passed in.
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsReady { get; }

    public bool MatrixComplete { get; }

    public bool DpiMatrixComplete { get; }

    public bool MonitorMatrixComplete { get; }

    public bool PermissionMatrixComplete { get; }

    public bool RouteSmokeComplete { get; }

    public bool CaptureGateRequested { get; }

    public bool InputGateRequested { get; }

    public bool CaptureInputGateMustRemainClosed { get; }

    public int RequiredCaseCount { get; }

    public int PassedRequiredCaseCount { get; }

    public int FailedRequiredCaseCount { get; }

    public int SkippedRequiredCaseCount { get; }

    public int MissingRequiredCaseCount { get; }

    public IReadOnlyList<EnvironmentSmokeMatrixCase> Cases { get; }

    public IReadOnlyList<string> MissingRequiredCaseKeys { get; }

    public IReadOnlyList<string> FailedRequiredCaseKeys { get; }

    public IReadOnlyList<string> SkippedRequiredCaseKeys { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}
