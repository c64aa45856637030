/*
 * Holds one immutable snapshot of mainline handoff readiness, made up of Gate 2, the Gate 2 return
 * packet, Gate 8, final audit, git state, handoff flags and production-boundary flags. Most
 * optional parameters default to values that keep the evidence boundaries closed.
 * Gate2ReturnPacketReady defaults to false, so a caller that supplies no return packet data cannot
 * request a handoff. CanRequestFormalHandoff combines everything into one answer, and
 * RequiresMainlineEvidence is its inverse. The computed properties are recalculated from the
 * stored fields on each access.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationMainlineReadinessStatus
{
    public WinUiMigrationMainlineReadinessStatus(
        string summaryPath,
        bool evidenceLoaded,
        bool gate2Ready,
        bool gate2ArchiveReady,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool formalCutoverAllowed,
        bool finalAuditReady,
        bool finalAuditEvidenceArchived,
        bool gitWorktreeClean,
        bool gitHeadTagged,
        bool mainlineHandoffReady,
        bool formalHandoffAllowed,
        bool mainlineBlockedUntilStrictReady,
        bool productionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool productionCutoverCommandDisabled,
        string stopReason,
        string message,
        IEnumerable<string>? checklistLines = null,
        bool runtimeLibraryEvidenceBoundaryReady = true,
        bool runtimeLibraryFilesCreateFormalHandoff = false,
        bool formalBlockerReceiptCreatesEvidence = false,
        bool finalAuditRejectedSubstitutesReady = true,
        bool formalBlockerRejectedSubstituteClassesReady = true,
        string gate2ReturnPacketSummaryStatus = "",
        bool gate2ReturnPacketReady = false,
        int gate2ReturnPacketMissingRequiredFileCount = 0,
        string gate2ReturnPacketMissingRequiredFiles = "",
        string gate2ReturnPacketReadyBlocker = "",
        string gate2ReturnPacketMissingRequiredFileActions = "",
        string gate2ReturnPacketMissingRequiredFileDestinations = "",
        string gate2ReturnPacketNextHumanAction = "",
        bool gate2ReturnPacketRequiresGate2StrictValidationReceiptReady = true,
        bool gate2ReturnPacketCreatesReadyEvidence = false,
        bool gate2ReturnPacketIsEvidence = false,
        bool gate2ReturnPacketFormalCutoverAllowed = false,
        bool gate2ReturnPacketProductionWritesEnabled = false,
        bool gate2ReturnPacketWinUiRealInputEnabled = false,
        bool gate2ReturnPacketProductionCutoverEnabled = false)
    {
        // Null strings become empty strings here, the same way as for the other string parameters
        // below.
        SummaryPath = summaryPath ?? string.Empty;
        EvidenceLoaded = evidenceLoaded;
        Gate2Ready = gate2Ready;
        Gate2ArchiveReady = gate2ArchiveReady;
        Gate2ReturnPacketSummaryStatus = gate2ReturnPacketSummaryStatus ?? string.Empty;
        Gate2ReturnPacketReady = gate2ReturnPacketReady;
        // A negative count is stored as 0; for example, -3 becomes 0. The count and the return
        // packet text fields are informational only and play no part in CanRequestFormalHandoff.
        Gate2ReturnPacketMissingRequiredFileCount = Math.Max(0, gate2ReturnPacketMissingRequiredFileCount);
        Gate2ReturnPacketMissingRequiredFiles = gate2ReturnPacketMissingRequiredFiles ?? string.Empty;
        Gate2ReturnPacketReadyBlocker = gate2ReturnPacketReadyBlocker ?? string.Empty;
        Gate2ReturnPacketMissingRequiredFileActions = gate2ReturnPacketMissingRequiredFileActions ?? string.Empty;
        Gate2ReturnPacketMissingRequiredFileDestinations = gate2ReturnPacketMissingRequiredFileDestinations ?? string.Empty;
        Gate2ReturnPacketNextHumanAction = gate2ReturnPacketNextHumanAction ?? string.Empty;
        Gate2ReturnPacketRequiresGate2StrictValidationReceiptReady = gate2ReturnPacketRequiresGate2StrictValidationReceiptReady;
        Gate2ReturnPacketCreatesReadyEvidence = gate2ReturnPacketCreatesReadyEvidence;
        Gate2ReturnPacketIsEvidence = gate2ReturnPacketIsEvidence;
        Gate2ReturnPacketFormalCutoverAllowed = gate2ReturnPacketFormalCutoverAllowed;
        Gate2ReturnPacketProductionWritesEnabled = gate2ReturnPacketProductionWritesEnabled;
        Gate2ReturnPacketWinUiRealInputEnabled = gate2ReturnPacketWinUiRealInputEnabled;
        Gate2ReturnPacketProductionCutoverEnabled = gate2ReturnPacketProductionCutoverEnabled;
        Gate8FormalCutoverReady = gate8FormalCutoverReady;
        Gate8ApprovalReady = gate8ApprovalReady;
        Gate8FinalReviewerSignoffArchived = gate8FinalReviewerSignoffArchived;
        FormalCutoverAllowed = formalCutoverAllowed;
        FinalAuditReady = finalAuditReady;
        FinalAuditEvidenceArchived = finalAuditEvidenceArchived;
        GitWorktreeClean = gitWorktreeClean;
        GitHeadTagged = gitHeadTagged;
        MainlineHandoffReady = mainlineHandoffReady;
        FormalHandoffAllowed = formalHandoffAllowed;
        MainlineBlockedUntilStrictReady = mainlineBlockedUntilStrictReady;
        ProductionWritesRemainDisabled = productionWritesRemainDisabled;
        WinUiRealInputRemainsDisabled = winUiRealInputRemainsDisabled;
        ProductionCutoverCommandDisabled = productionCutoverCommandDisabled;
        RuntimeLibraryEvidenceBoundaryReady = runtimeLibraryEvidenceBoundaryReady;
        RuntimeLibraryFilesCreateFormalHandoff = runtimeLibraryFilesCreateFormalHandoff;
        FormalBlockerReceiptCreatesEvidence = formalBlockerReceiptCreatesEvidence;
        FinalAuditRejectedSubstitutesReady = finalAuditRejectedSubstitutesReady;
        FormalBlockerRejectedSubstituteClassesReady = formalBlockerRejectedSubstituteClassesReady;
        StopReason = stopReason ?? string.Empty;
        Message = message ?? string.Empty;
        // The checklist is copied into a new array, and null gives an empty list.
        ChecklistLines = checklistLines?.ToArray() ?? [];
    }

    public string SummaryPath { get; }

    public bool EvidenceLoaded { get; }

    public bool Gate2Ready { get; }

    public bool Gate2ArchiveReady { get; }

    public string Gate2ReturnPacketSummaryStatus { get; }

    public bool Gate2ReturnPacketReady { get; }

    public int Gate2ReturnPacketMissingRequiredFileCount { get; }

    public string Gate2ReturnPacketMissingRequiredFiles { get; }

    public string Gate2ReturnPacketReadyBlocker { get; }

    public string Gate2ReturnPacketMissingRequiredFileActions { get; }

    public string Gate2ReturnPacketMissingRequiredFileDestinations { get; }

    public string Gate2ReturnPacketNextHumanAction { get; }

    public bool Gate2ReturnPacketRequiresGate2StrictValidationReceiptReady { get; }

    public bool Gate2ReturnPacketCreatesReadyEvidence { get; }

    public bool Gate2ReturnPacketIsEvidence { get; }

    public bool Gate2ReturnPacketFormalCutoverAllowed { get; }

    public bool Gate2ReturnPacketProductionWritesEnabled { get; }

    public bool Gate2ReturnPacketWinUiRealInputEnabled { get; }

    public bool Gate2ReturnPacketProductionCutoverEnabled { get; }

    /// <summary>
    /// All six return packet flags must be false for the boundary to count as closed. If any one is
    /// true, for example the packet claims to be evidence, it counts as open and blocks the
    /// handoff.
    /// </summary>
    public bool Gate2ReturnPacketBoundaryClosed
        => !Gate2ReturnPacketCreatesReadyEvidence
           && !Gate2ReturnPacketIsEvidence
           && !Gate2ReturnPacketFormalCutoverAllowed
           && !Gate2ReturnPacketProductionWritesEnabled
           && !Gate2ReturnPacketWinUiRealInputEnabled
           && !Gate2ReturnPacketProductionCutoverEnabled;

    public bool Gate8FormalCutoverReady { get; }

    public bool Gate8ApprovalReady { get; }

    public bool Gate8FinalReviewerSignoffArchived { get; }

    public bool FormalCutoverAllowed { get; }

    public bool FinalAuditReady { get; }

    public bool FinalAuditEvidenceArchived { get; }

    public bool GitWorktreeClean { get; }

    public bool GitHeadTagged { get; }

    public bool MainlineHandoffReady { get; }

    public bool FormalHandoffAllowed { get; }

    /// <summary>
    /// This flag works the opposite way from its neighbours: it must be false for a handoff to be
    /// requested.
    /// </summary>
    public bool MainlineBlockedUntilStrictReady { get; }

    public bool ProductionWritesRemainDisabled { get; }

    public bool WinUiRealInputRemainsDisabled { get; }

    public bool ProductionCutoverCommandDisabled { get; }

    public bool RuntimeLibraryEvidenceBoundaryReady { get; }

    public bool RuntimeLibraryFilesCreateFormalHandoff { get; }

    public bool FormalBlockerReceiptCreatesEvidence { get; }

    public bool FinalAuditRejectedSubstitutesReady { get; }

    public bool FormalBlockerRejectedSubstituteClassesReady { get; }

    /// <summary>
    /// The three readiness flags must be true and the two "creates" flags must be false. With only
    /// constructor defaults this property is true.
    /// </summary>
    public bool FormalEvidenceBoundaryClosed
        => FinalAuditRejectedSubstitutesReady
           && FormalBlockerRejectedSubstituteClassesReady
           && RuntimeLibraryEvidenceBoundaryReady
           && !RuntimeLibraryFilesCreateFormalHandoff
           && !FormalBlockerReceiptCreatesEvidence;

    public string StopReason { get; }

    public string Message { get; }

    public IReadOnlyList<string> ChecklistLines { get; }

    /// <summary>
    /// All 21 conditions must hold. Note the negated MainlineBlockedUntilStrictReady. The three
    /// boundary flags must be true here, meaning production controls stay off. Two of the
    /// conditions are themselves compound checks.
    /// </summary>
    public bool CanRequestFormalHandoff
        => EvidenceLoaded
           && Gate2Ready
           && Gate2ArchiveReady
           && Gate2ReturnPacketReady
           && Gate2ReturnPacketRequiresGate2StrictValidationReceiptReady
           && Gate2ReturnPacketBoundaryClosed
           && Gate8FormalCutoverReady
           && Gate8ApprovalReady
           && Gate8FinalReviewerSignoffArchived
           && FormalCutoverAllowed
           && FinalAuditReady
           && FinalAuditEvidenceArchived
           && GitWorktreeClean
           && GitHeadTagged
           && MainlineHandoffReady
           && FormalHandoffAllowed
           && !MainlineBlockedUntilStrictReady
           && ProductionWritesRemainDisabled
           && WinUiRealInputRemainsDisabled
           && ProductionCutoverCommandDisabled
           && FormalEvidenceBoundaryClosed;

    /// <summary>
    /// Always the exact opposite of CanRequestFormalHandoff.
    /// </summary>
    public bool RequiresMainlineEvidence => !CanRequestFormalHandoff;
}
