namespace DradeRen.Core.DREdit;

/// <summary>
/// Result of checking a loaded sample against the legacy open-sample rules. Null text becomes
/// empty and null lists become empty arrays; the lists are copied.
/// </summary>
public sealed class DREditLegacyOpenSampleComparison
{
    public DREditLegacyOpenSampleComparison(
        bool isSuccess,
        string message,
        string evidenceId,
        string stopReason,
        int requestedSampleIndex,
        int normalizedSampleIndex,
        string workModeName,
        int expectedGroupCount,
        int expectedSlotCountPerGroup,
        int expectedLegacySlotCount,
        int loadedKnownSlotCount,
        int loadedImageSlotCount,
        int loadedEmptySlotCount,
        string sourceEvidenceId,
        string sourcePath,
        bool sourceMatchesCandidate,
        string matchedCandidatePath,
        int matchedCandidateIndex,
        bool usesReadOnlyLastGoodFallback,
        bool legacyWouldRestoreLastGood,
        bool groupLayoutMatches,
        IReadOnlyList<string> candidatePaths,
        IReadOnlyList<string> missingLegacySlotKeys,
        IReadOnlyList<string> unexpectedSlotKeys)
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        RequestedSampleIndex = requestedSampleIndex;
        NormalizedSampleIndex = normalizedSampleIndex;
        WorkModeName = workModeName ?? string.Empty;
        ExpectedGroupCount = expectedGroupCount;
        ExpectedSlotCountPerGroup = expectedSlotCountPerGroup;
        ExpectedLegacySlotCount = expectedLegacySlotCount;
        LoadedKnownSlotCount = loadedKnownSlotCount;
        LoadedImageSlotCount = loadedImageSlotCount;
        LoadedEmptySlotCount = loadedEmptySlotCount;
        SourceEvidenceId = sourceEvidenceId ?? string.Empty;
        SourcePath = sourcePath ?? string.Empty;
        SourceMatchesCandidate = sourceMatchesCandidate;
        MatchedCandidatePath = matchedCandidatePath ?? string.Empty;
        MatchedCandidateIndex = matchedCandidateIndex;
        UsesReadOnlyLastGoodFallback = usesReadOnlyLastGoodFallback;
        LegacyWouldRestoreLastGood = legacyWouldRestoreLastGood;
        GroupLayoutMatches = groupLayoutMatches;
        CandidatePaths = candidatePaths?.ToArray() ?? Array.Empty<string>();
        MissingLegacySlotKeys = missingLegacySlotKeys?.ToArray() ?? Array.Empty<string>();
        UnexpectedSlotKeys = unexpectedSlotKeys?.ToArray() ?? Array.Empty<string>();
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public int RequestedSampleIndex { get; }

    public int NormalizedSampleIndex { get; }

    public string WorkModeName { get; }

    public int ExpectedGroupCount { get; }

    public int ExpectedSlotCountPerGroup { get; }

    public int ExpectedLegacySlotCount { get; }

    public int LoadedKnownSlotCount { get; }

    public int LoadedImageSlotCount { get; }

    public int LoadedEmptySlotCount { get; }

    public string SourceEvidenceId { get; }

    public string SourcePath { get; }

    public bool SourceMatchesCandidate { get; }

    public string MatchedCandidatePath { get; }

    public int MatchedCandidateIndex { get; }

    public bool UsesReadOnlyLastGoodFallback { get; }

    public bool LegacyWouldRestoreLastGood { get; }

    public bool GroupLayoutMatches { get; }

    public IReadOnlyList<string> CandidatePaths { get; }

    public IReadOnlyList<string> MissingLegacySlotKeys { get; }

    public IReadOnlyList<string> UnexpectedSlotKeys { get; }

    public int CandidateCount => CandidatePaths.Count;

    public int MissingLegacySlotCount => MissingLegacySlotKeys.Count;

    public int UnexpectedSlotCount => UnexpectedSlotKeys.Count;
}
