namespace DradeRen.Core.Migration;

/// <summary>
/// Builds and evaluates the migration evidence manifest, and saves it to or loads it from an
/// evidence directory.
/// </summary>
public interface IWinUiMigrationEvidenceManifestService
{
    string GetDefaultEvidenceDirectory(string? baseDirectory = null);
    WinUiMigrationEvidenceManifest CreateDefaultManifest(
        IEnumerable<WinUiMigrationEvidenceManifestItem>? evidenceItems = null,
        bool winUiProductionWritesRemainDisabled = true,
        bool winUiRealInputRemainsDisabled = true);
    WinUiMigrationEvidenceManifest Evaluate(
        IEnumerable<WinUiMigrationEvidenceManifestItem> evidenceItems,
        bool winUiProductionWritesRemainDisabled = true,
        bool winUiRealInputRemainsDisabled = true);
    WinUiMigrationEvidenceManifestResult Save(
        WinUiMigrationEvidenceManifest manifest,
        string directoryPath,
        bool overwrite = true);
    WinUiMigrationEvidenceManifestResult Load(string directoryPath);
}
