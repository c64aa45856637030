/*
 * Two classes report operator-machine evidence. The status object takes exactly two evidence
 * items, the environment smoke matrix and the LINE capture bundle. It combines them into a
 * two-entry list and one readiness flag, next to fixed safety flags. The file result is filled
 * after a summary is written: it holds the write details (directory, paths, bytes), a status and
 * copies of its flags, identifiers and counts. Both set get-only properties once in their
 * constructors. The status computes its flags itself, but the file result only stores what its
 * caller passes.
 */
using System;
using System.Collections.Generic;

namespace DradeRen.Core.Migration;

/// <summary>
/// Operator-machine evidence status.
/// This model only records evidence state; it never authorizes production writes.
/// </summary>
public sealed class WinUiMigrationOperatorMachineEvidenceStatus
{
    /// <summary>
    /// Returned by RuntimeLibraryEvidenceNotice. Being a const, its text is compiled into any
    /// caller that reads the constant directly.
    /// </summary>
    public const string RuntimeLibraryEvidenceNoticeText = "Runtime/library .dll files are dependency artifacts and cannot satisfy Gate 2 operator evidence, WinForms LINE real comparison evidence, Gate 7 rollback readiness evidence, Gate 8 approval evidence, final audit evidence, release tagging, or formal handoff by themselves.";

    public WinUiMigrationOperatorMachineEvidenceStatus(
        WinUiMigrationOperatorMachineEvidenceStatusItem environmentSmokeMatrix,
        WinUiMigrationOperatorMachineEvidenceStatusItem lineCaptureBundle,
        string message)
    {
        // Both items are required. A null item throws here, before any property is set, so the
        // readiness properties below never dereference null, while a null message only becomes
        // empty.
        EnvironmentSmokeMatrix = environmentSmokeMatrix ?? throw new ArgumentNullException(nameof(environmentSmokeMatrix));
        LineCaptureBundle = lineCaptureBundle ?? throw new ArgumentNullException(nameof(lineCaptureBundle));
        Message = message ?? string.Empty;
        // Built from the already-checked properties in a fixed order, smoke matrix first and
        // capture bundle second, so Items always has exactly two entries.
        Items = new[] { EnvironmentSmokeMatrix, LineCaptureBundle };
    }

    public WinUiMigrationOperatorMachineEvidenceStatusItem EnvironmentSmokeMatrix { get; }

    public WinUiMigrationOperatorMachineEvidenceStatusItem LineCaptureBundle { get; }

    public IReadOnlyList<WinUiMigrationOperatorMachineEvidenceStatusItem> Items { get; }

    public string Message { get; }

    /// <summary>
    /// True only when both items report Ready. For example, a ready smoke matrix with a capture
    /// bundle that is not ready gives false, which makes RequiresRealOperatorMachineEvidence true.
    /// </summary>
    public bool AllRequiredEvidenceReady => EnvironmentSmokeMatrix.Ready && LineCaptureBundle.Ready;

    public bool RequiresRealOperatorMachineEvidence => !AllRequiredEvidenceReady;

    /// <summary>
    /// This flag and the three below are hard-coded and ignore the items, so they keep the same
    /// values even when all evidence is ready.
    /// </summary>
    public bool ProductionWritesRemainDisabled => true;

    public bool WinUiRealInputRemainsDisabled => true;

    public bool ProductionCutoverCommandDisabled => true;

    public bool RuntimeLibraryFilesCreateReadyEvidence => false;

    public string RuntimeLibraryEvidenceNotice => RuntimeLibraryEvidenceNoticeText;
}

/// <summary>
/// Status-only file result describing a written evidence status summary.
/// </summary>
public sealed class WinUiMigrationOperatorMachineEvidenceStatusFileResult
{
    /// <summary>
    /// Nothing is cross-checked here: the readiness flags, counts and evidence ids are stored as
    /// given, even if they differ from Status. Null strings become empty.
    /// </summary>
    public WinUiMigrationOperatorMachineEvidenceStatusFileResult(
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        WinUiMigrationOperatorMachineEvidenceStatus status,
        bool allRequiredEvidenceReady,
        bool requiresRealOperatorMachineEvidence,
        bool productionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool productionCutoverCommandDisabled,
        bool runtimeLibraryFilesCreateReadyEvidence,
        string runtimeLibraryEvidenceNotice,
        string environmentSmokeMatrixEvidenceId,
        string lineCaptureBundleEvidenceId,
        int itemCount,
        int readyItemCount,
        string evidenceId,
        string message,
        string stopReason)
    {
        IsSuccess = isSuccess;
        CreatedDirectory = createdDirectory;
        DirectoryPath = directoryPath ?? string.Empty;
        SummaryPath = summaryPath ?? string.Empty;
        ReviewPath = reviewPath ?? string.Empty;
        BytesWritten = bytesWritten;
        // Status is stored as passed, with no null check, so it can be null while the string
        // properties never are.
        Status = status;
        AllRequiredEvidenceReady = allRequiredEvidenceReady;
        RequiresRealOperatorMachineEvidence = requiresRealOperatorMachineEvidence;
        ProductionWritesRemainDisabled = productionWritesRemainDisabled;
        WinUiRealInputRemainsDisabled = winUiRealInputRemainsDisabled;
        ProductionCutoverCommandDisabled = productionCutoverCommandDisabled;
        RuntimeLibraryFilesCreateReadyEvidence = runtimeLibraryFilesCreateReadyEvidence;
        RuntimeLibraryEvidenceNotice = runtimeLibraryEvidenceNotice ?? string.Empty;
        EnvironmentSmokeMatrixEvidenceId = environmentSmokeMatrixEvidenceId ?? string.Empty;
        LineCaptureBundleEvidenceId = lineCaptureBundleEvidenceId ?? string.Empty;
        ItemCount = itemCount;
        ReadyItemCount = readyItemCount;
        EvidenceId = evidenceId ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public bool CreatedDirectory { get; }

    public string DirectoryPath { get; }

    public string SummaryPath { get; }

    public string ReviewPath { get; }

    public long BytesWritten { get; }

    public WinUiMigrationOperatorMachineEvidenceStatus Status { get; }

    public bool AllRequiredEvidenceReady { get; }

    public bool RequiresRealOperatorMachineEvidence { get; }

    public bool ProductionWritesRemainDisabled { get; }

    public bool WinUiRealInputRemainsDisabled { get; }

    public bool ProductionCutoverCommandDisabled { get; }

    public bool RuntimeLibraryFilesCreateReadyEvidence { get; }

    public string RuntimeLibraryEvidenceNotice { get; }

    public string EnvironmentSmokeMatrixEvidenceId { get; }

    public string LineCaptureBundleEvidenceId { get; }

    /// <summary>
    /// For a status built by the class above, Items has two entries, so a matching ItemCount is 2
    /// and ReadyItemCount lies between 0 and 2. This constructor does not enforce either value.
    /// </summary>
    public int ItemCount { get; }

    public int ReadyItemCount { get; }

    public string EvidenceId { get; }

    public string Message { get; }

    /// <summary>
    /// Like Message, StopReason is never null; a missing reason is stored as an empty string.
    /// </summary>
    public string StopReason { get; }
}
