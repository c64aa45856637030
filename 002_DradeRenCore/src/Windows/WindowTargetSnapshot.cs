namespace DradeRen.Core.Windows;

/// <summary>
/// The windows that matched one title query, with the one picked as the target. Null text becomes
/// empty and null candidates an empty list.
/// </summary>
public sealed class WindowTargetSnapshot
{
    public WindowTargetSnapshot(
        bool isSuccess,
        string query,
        WindowTarget? primaryTarget,
        IReadOnlyList<WindowTarget> candidates,
        string message,
        string evidenceId)
    {
        IsSuccess = isSuccess;
        Query = query ?? string.Empty;
        PrimaryTarget = primaryTarget;
        Candidates = candidates ?? Array.Empty<WindowTarget>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public string Query { get; }

    public WindowTarget? PrimaryTarget { get; }

    public IReadOnlyList<WindowTarget> Candidates { get; }

    public string Message { get; }

    public string EvidenceId { get; }
}
