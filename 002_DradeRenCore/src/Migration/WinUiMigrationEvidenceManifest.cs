/*
 * Immutable data carriers for migration evidence: a manifest with its rows and gate flags, a
 * single row, and the result of an operation that writes manifest files. Each constructor replaces
 * null strings with empty strings, so readers of these string properties never see null.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Items is never null, because a null list is replaced with an empty array. The two "remain
/// disabled" flags and CanEnterFieldAcceptance are stored exactly as given, with no checks between
/// them.
/// </summary>
public sealed class WinUiMigrationEvidenceManifest
{
    public WinUiMigrationEvidenceManifest(
        IReadOnlyList<WinUiMigrationEvidenceManifestItem>? items,
        bool winUiProductionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool canEnterFieldAcceptance,
        string evidenceId,
        string message,
        string stopReason)
    {
        Items = items ?? Array.Empty<WinUiMigrationEvidenceManifestItem>();
        WinUiProductionWritesRemainDisabled = winUiProductionWritesRemainDisabled;
        WinUiRealInputRemainsDisabled = winUiRealInputRemainsDisabled;
        CanEnterFieldAcceptance = canEnterFieldAcceptance;
        EvidenceId = evidenceId ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public IReadOnlyList<WinUiMigrationEvidenceManifestItem> Items { get; }

    public bool WinUiProductionWritesRemainDisabled { get; }

    public bool WinUiRealInputRemainsDisabled { get; }

    public bool CanEnterFieldAcceptance { get; }

    public string EvidenceId { get; }

    public string Message { get; }

    public string StopReason { get; }
}

/// <summary>
/// Required and Satisfied are independent flags. The import service rebuilds a row with a new
/// Satisfied, path, id and note but always copies Key and Required.
/// </summary>
public sealed class WinUiMigrationEvidenceManifestItem
{
    public WinUiMigrationEvidenceManifestItem(
        string key,
        bool required,
        bool satisfied,
        string evidencePath,
        string evidenceId,
        string note)
    {
        Key = key ?? string.Empty;
        Required = required;
        Satisfied = satisfied;
        EvidencePath = evidencePath ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        Note = note ?? string.Empty;
    }

    public string Key { get; }

    public bool Required { get; }

    public bool Satisfied { get; }

    public string EvidencePath { get; }

    public string EvidenceId { get; }

    public string Note { get; }
}

/// <summary>
/// Manifest is stored without a null check, unlike the string fields, so it can be null.
/// BytesWritten is likewise stored as passed.
/// </summary>
public sealed class WinUiMigrationEvidenceManifestResult
{
    public WinUiMigrationEvidenceManifestResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string manifestPath,
        long bytesWritten,
        WinUiMigrationEvidenceManifest manifest,
        string evidenceId,
        string message,
        string stopReason)
    {
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ManifestPath = manifestPath ?? string.Empty;
        BytesWritten = bytesWritten;
        Manifest = manifest;
        EvidenceId = evidenceId ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public bool CreatedDirectory { get; }

    public string DirectoryPath { get; }

    public string SummaryPath { get; }

    public string ManifestPath { get; }

    public long BytesWritten { get; }

    public WinUiMigrationEvidenceManifest Manifest { get; }

    public string EvidenceId { get; }

    public string Message { get; }

    public string StopReason { get; }
}
