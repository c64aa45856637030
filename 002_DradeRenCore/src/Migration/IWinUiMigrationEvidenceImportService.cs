namespace DradeRen.Core.Migration;

/// <summary>
/// Imports the evidence that can be loaded from the manifest rows' evidence directories.
/// </summary>
public interface IWinUiMigrationEvidenceImportService
{
    WinUiMigrationEvidenceImportResult ImportLoadableEvidence(
        IEnumerable<WinUiMigrationEvidenceManifestItem>? evidenceItems,
        bool winUiProductionWritesRemainDisabled = true,
        bool winUiRealInputRemainsDisabled = true);
}
