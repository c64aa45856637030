/*
 * Immutable records carry data for a migration evidence page: one evidence entry, the inputs of a
 * cutover switch plan, and an operator machine evidence status with its texts and item list;
 * beyond value equality they define no behaviour.
 */
namespace DradeRen.WinUI.ViewModels;

using System.Collections.Generic;
using DradeRen.Core.Migration;

internal sealed record MigrationEvidenceInputItem(
    string Key,
    bool Required,
    bool Satisfied,
    string EvidencePath,
    string EvidenceId,
    string Note);

internal sealed record MigrationCutoverSwitchPlanInput(
    string CandidatePackagePath,
    string CandidatePackageEvidenceId,
    string RollbackBaselinePath,
    string RollbackRunbookPath,
    bool RollbackCommandReviewed,
    string OperatorConfirmation)
{
    /// <summary>
    /// One shared instance, built once, with every string empty and the review flag false.
    /// </summary>
    public static MigrationCutoverSwitchPlanInput Empty { get; } = new(
        string.Empty,
        string.Empty,
        string.Empty,
        string.Empty,
        false,
        string.Empty);
}

internal sealed record MigrationOperatorMachineEvidencePageStatus(
    WinUiMigrationOperatorMachineEvidenceStatus Status,
    string Summary,
    string Checklist,
    string GateSequence,
    IReadOnlyList<string> Items,
    string OperationSummary);
