/*
 * Two immutable models for rehearsing a save of proposed sample bytes to a test-only location. The
 * request names the source evidence, the proposed bytes and the test root. The evidence record
 * holds the paths, evidence ids, pass/fail flags and the nested save and rollback results that the
 * rehearsal produced. Both models normalize their inputs in the constructor, so readers see no
 * null strings and no null byte list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DradeRen.Core.DREdit;

/// <summary>
/// Flags such as WritesRealSample and RealSourceUnchanged are plain values supplied by whoever
/// builds the record; nothing here derives them or checks them against each other.
/// </summary>
public sealed class DREditTestOnlyRehearsalEvidence
{
    /// <summary>
    /// Null strings become empty, and byte counts are clamped at zero, so -5 becomes 0. The nested
    /// save result and rollback rehearsal are stored as given and may be null.
    /// </summary>
    public DREditTestOnlyRehearsalEvidence(
        bool isSuccess,
        string message,
        string sourcePath,
        string testOnlyRootPath,
        string testOnlyDestinationPath,
        string backupPath,
        string lastGoodPath,
        string originalEvidenceId,
        string proposedEvidenceId,
        string controlledSaveEvidenceId,
        string rollbackRehearsalEvidenceId,
        bool sourceCopiedToTestDestination,
        bool destinationIsUnderTestRoot,
        bool controlledSavePassed,
        bool rollbackRehearsalPassed,
        bool realSourceUnchanged,
        bool writesRealSample,
        bool productionWriteCommandCanExecute,
        long originalByteCount,
        long proposedByteCount,
        DREditControlledSaveResult controlledSaveResult,
        DREditRollbackRehearsalEvidence rollbackRehearsal,
        string evidenceId,
        string stopReason)
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        SourcePath = sourcePath ?? string.Empty;
        TestOnlyRootPath = testOnlyRootPath ?? string.Empty;
        TestOnlyDestinationPath = testOnlyDestinationPath ?? string.Empty;
        BackupPath = backupPath ?? string.Empty;
        LastGoodPath = lastGoodPath ?? string.Empty;
        OriginalEvidenceId = originalEvidenceId ?? string.Empty;
        ProposedEvidenceId = proposedEvidenceId ?? string.Empty;
        ControlledSaveEvidenceId = controlledSaveEvidenceId ?? string.Empty;
        RollbackRehearsalEvidenceId = rollbackRehearsalEvidenceId ?? string.Empty;
        SourceCopiedToTestDestination = sourceCopiedToTestDestination;
        DestinationIsUnderTestRoot = destinationIsUnderTestRoot;
        ControlledSavePassed = controlledSavePassed;
        RollbackRehearsalPassed = rollbackRehearsalPassed;
        RealSourceUnchanged = realSourceUnchanged;
        WritesRealSample = writesRealSample;
        ProductionWriteCommandCanExecute = productionWriteCommandCanExecute;
        OriginalByteCount = Math.Max(0L, originalByteCount);
        ProposedByteCount = Math.Max(0L, proposedByteCount);
        ControlledSaveResult = controlledSaveResult;
        RollbackRehearsal = rollbackRehearsal;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public string SourcePath { get; }

    public string TestOnlyRootPath { get; }

    public string TestOnlyDestinationPath { get; }

    public string BackupPath { get; }

    public string LastGoodPath { get; }

    public string OriginalEvidenceId { get; }

    public string ProposedEvidenceId { get; }

    public string ControlledSaveEvidenceId { get; }

    public string RollbackRehearsalEvidenceId { get; }

    public bool SourceCopiedToTestDestination { get; }

    public bool DestinationIsUnderTestRoot { get; }

    public bool ControlledSavePassed { get; }

    public bool RollbackRehearsalPassed { get; }

    public bool RealSourceUnchanged { get; }

    public bool WritesRealSample { get; }

    public bool ProductionWriteCommandCanExecute { get; }

    public long OriginalByteCount { get; }

    public long ProposedByteCount { get; }

    public DREditControlledSaveResult ControlledSaveResult { get; }

    public DREditRollbackRehearsalEvidence RollbackRehearsal { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

public sealed class DREditTestOnlyRehearsalRequest
{
    /// <summary>
    /// The proposed bytes are copied into a new array, so later changes to the caller's list do not
    /// alter the request, and null becomes an empty array. SourceEvidence is stored without a null
    /// check.
    /// </summary>
    public DREditTestOnlyRehearsalRequest(
        DREditSampleEvidence sourceEvidence,
        IReadOnlyList<byte> proposedBytes,
        string testOnlyRootPath,
        DateTimeOffset? timestamp = null)
    {
        SourceEvidence = sourceEvidence;
        ProposedBytes = proposedBytes?.ToArray() ?? Array.Empty<byte>();
        TestOnlyRootPath = testOnlyRootPath ?? string.Empty;
        // When no timestamp is given, the current time is taken at construction, so pass one
        // explicitly when repeatable results are needed.
        Timestamp = timestamp ?? DateTimeOffset.Now;
    }

    public DREditSampleEvidence SourceEvidence { get; }

    public IReadOnlyList<byte> ProposedBytes { get; }

    public string TestOnlyRootPath { get; }

    public DateTimeOffset Timestamp { get; }
}
