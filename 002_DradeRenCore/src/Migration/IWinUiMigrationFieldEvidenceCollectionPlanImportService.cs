/*
 * Declares one operation that imports field evidence from a plan directory against the given
 * manifest items and returns an import result.
 */
using System.Collections.Generic;
using DradeRen.Core.Migration;

namespace DradeRen.Core.Migration;

public interface IWinUiMigrationFieldEvidenceCollectionPlanImportService
{
    /// <summary>
    /// Both disabled flags default to true when the caller omits them.
    /// </summary>
    WinUiMigrationFieldEvidenceCollectionPlanImportResult ImportFromPlanDirectory(
        IEnumerable<WinUiMigrationEvidenceManifestItem> evidenceItems,
        string planDirectoryPath,
        bool winUiProductionWritesRemainDisabled = true,
        bool winUiRealInputRemainsDisabled = true);
}
