/*
 * Assembles a read-only migration dashboard snapshot by querying four injected status sources and
 * turning their results into display strings, blocker lines and counts. BuildStatus drives the
 * whole flow. It reads operator-machine evidence, Gate 8 cutover status, mainline readiness and
 * the final audit result, derives the combined readiness flags, and passes everything to the
 * WinUiMigrationDashboardStatus constructor. The private static helpers only format and share no
 * state beyond the class constants. When the final audit result reports success, its seven
 * readiness flags replace the evidence and Gate 8 flags as the source for both the blocker list
 * and the cleared-blocker count.
 */
using System;
using System.Linq;

namespace DradeRen.Core.Migration;

/// <summary>
/// Holds no mutable state. The four service references are set once in the constructor, and each
/// BuildStatus call queries them again, so the result reflects what those services report at call
/// time.
/// </summary>
public sealed class WinUiMigrationDashboardStatusService : IWinUiMigrationDashboardStatusService
{
    /// <summary>
    /// This figure is shown in the planning summary and passed to the dashboard status as it
    /// stands; nothing in this class computes it from evidence.
    /// </summary>
    private const int OverallMigrationEstimatePercent = 99;
    /// <summary>
    /// The completed and total parity checklist counts are hard-coded. They appear in the planning
    /// summary as "849 of 1038" and are also passed directly to the status object.
    /// </summary>
    private const int PlanningChecklistCompletedItems = 849;
    private const int PlanningChecklistTotalItems = 1038;
    /// <summary>
    /// Kept separately rather than computed from the two counts above. 849 / 1038 is about 81.8,
    /// shown here as 82, so changing either count means updating this value by hand to keep the
    /// summary line consistent.
    /// </summary>
    private const int PlanningChecklistPercent = 82;
    /// <summary>
    /// Denominator for the "N of 7 blockers cleared" line. It matches the seven entries in both
    /// BuildFormalCutoverBlockerItems and BuildFinalAuditCutoverReadiness, so adding or removing a
    /// blocker row also requires changing this constant.
    /// </summary>
    private const int FormalCutoverTotalBlockerCount = 7;
    /// <summary>
    /// Injected collaborators. The full constructor rejects null for all four, so the methods below
    /// use them without null checks.
    /// </summary>
    private readonly IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService;
    private readonly IWinUiMigrationGate8FormalCutoverStatusService gate8FormalCutoverStatusService;
    private readonly IWinUiMigrationFinalAuditService finalAuditService;
    private readonly IWinUiMigrationMainlineReadinessStatusService mainlineReadinessStatusService;

    /// <summary>
    /// Creates the default concrete implementation for every service and delegates to the
    /// four-argument constructor.
    /// </summary>
    public WinUiMigrationDashboardStatusService()
        : this(
            new WinUiMigrationOperatorMachineEvidenceStatusService(),
            new WinUiMigrationGate8FormalCutoverStatusService(),
            new WinUiMigrationFinalAuditService(),
            new WinUiMigrationMainlineReadinessStatusService())
    {
    }

    /// <summary>
    /// Replaces only the operator-machine evidence service. The other three services are created
    /// with their default implementations before chaining to the full constructor.
    /// </summary>
    public WinUiMigrationDashboardStatusService(
        IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService)
        : this(
            operatorMachineEvidenceStatusService,
            new WinUiMigrationGate8FormalCutoverStatusService(),
            new WinUiMigrationFinalAuditService(),
            new WinUiMigrationMainlineReadinessStatusService())
    {
    }

    /// <summary>
    /// Replaces the evidence and Gate 8 services. The final audit and mainline readiness services
    /// keep their default implementations.
    /// </summary>
    public WinUiMigrationDashboardStatusService(
        IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService,
        IWinUiMigrationGate8FormalCutoverStatusService gate8FormalCutoverStatusService)
        : this(
            operatorMachineEvidenceStatusService,
            gate8FormalCutoverStatusService,
            new WinUiMigrationFinalAuditService(),
            new WinUiMigrationMainlineReadinessStatusService())
    {
    }

    /// <summary>
    /// Replaces every service except mainline readiness, which is still created with its default
    /// implementation.
    /// </summary>
    public WinUiMigrationDashboardStatusService(
        IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService,
        IWinUiMigrationGate8FormalCutoverStatusService gate8FormalCutoverStatusService,
        IWinUiMigrationFinalAuditService finalAuditService)
        : this(
            operatorMachineEvidenceStatusService,
            gate8FormalCutoverStatusService,
            finalAuditService,
            new WinUiMigrationMainlineReadinessStatusService())
    {
    }

    /// <summary>
    /// The only place where fields are assigned. Every other overload chains here, so the null
    /// checks apply no matter which overload a caller uses.
    /// </summary>
    public WinUiMigrationDashboardStatusService(
        IWinUiMigrationOperatorMachineEvidenceStatusService operatorMachineEvidenceStatusService,
        IWinUiMigrationGate8FormalCutoverStatusService gate8FormalCutoverStatusService,
        IWinUiMigrationFinalAuditService finalAuditService,
        IWinUiMigrationMainlineReadinessStatusService mainlineReadinessStatusService)
    {
        // Each null argument throws ArgumentNullException naming that parameter. The checks run in
        // declaration order, so the first null one is the one reported.
        this.operatorMachineEvidenceStatusService = operatorMachineEvidenceStatusService ??
            throw new ArgumentNullException(nameof(operatorMachineEvidenceStatusService));
        this.gate8FormalCutoverStatusService = gate8FormalCutoverStatusService ??
            throw new ArgumentNullException(nameof(gate8FormalCutoverStatusService));
        this.finalAuditService = finalAuditService ??
            throw new ArgumentNullException(nameof(finalAuditService));
        this.mainlineReadinessStatusService = mainlineReadinessStatusService ??
            throw new ArgumentNullException(nameof(mainlineReadinessStatusService));
    }

    /// <summary>
    /// Builds one dashboard snapshot. It queries the services, derives final audit readiness and
    /// overall formal cutover readiness, counts cleared blockers, then assembles the constructor
    /// arguments, many of them produced by the formatting helpers below. The arguments are
    /// positional and mostly strings or booleans, so a swapped pair would still compile; keep their
    /// order in step with the WinUiMigrationDashboardStatus constructor.
    /// </summary>
    public WinUiMigrationDashboardStatus BuildStatus()
    {
        // Each source is queried once per call. Every helper below reuses these results, so all
        // sections of one snapshot come from the same read.
        var evidenceStatus = operatorMachineEvidenceStatusService.BuildStatus();
        var gate8Status = gate8FormalCutoverStatusService.BuildDefaultStatus();
        var mainlineStatus = mainlineReadinessStatusService.BuildDefaultStatus();
        // The final audit is loaded from the directory the same service reports as its default, so
        // that service alone decides where the evidence is read from.
        var finalAuditStatus = finalAuditService.Load(
            finalAuditService.GetDefaultEvidenceDirectory());
        // A failed load counts as not ready even when FinalAuditReady is set, because IsSuccess is
        // checked first. BuildFinalAuditSummary and BuildFormalCutoverReadinessSummary repeat this
        // same conjunction.
        var finalAuditReady = finalAuditStatus.IsSuccess &&
            finalAuditStatus.FinalAuditReady;
        // Requires all three sources to agree: strict operator-machine evidence, Gate 8 permission
        // to request cutover, and a loaded, ready final audit. This flag is computed independently
        // of the blocker count. For example, the audit path can report 7 of 7 cleared while
        // CanRequestFormalCutover is false, leaving this flag False.
        var formalCutoverReady =
            evidenceStatus.AllRequiredEvidenceReady &&
            gate8Status.CanRequestFormalCutover &&
            finalAuditReady;
        // Computed once and reused for both the summary text and the numeric field, so both always
        // show the same number.
        var formalCutoverClearedBlockerCount = CountClearedFormalCutoverItems(
            evidenceStatus, gate8Status, finalAuditStatus);

        // The headline, stage and next-step strings, the six literal true values and the two fixed
        // label arrays do not depend on any service result. Only the remaining arguments are
        // derived from the queried statuses.
        return new WinUiMigrationDashboardStatus(
            "WinUI 3 beta migration is review-only",
            "Beta evidence review",
            "Collect real operator-machine evidence and archive the release readiness review before any guarded cutover implementation.",
            true,
            true,
            true,
            true,
            true,
            true,
            evidenceStatus.RequiresRealOperatorMachineEvidence,
            new[]
            {
                "Real operator-machine environment smoke matrix",
                "Real WinForms LINE capture evidence bundle",
                "Real field acceptance package and import audit",
                "Real cutover master gate evidence bundle",
                "Operator handoff sign-off",
                "Release notes, rollback instructions, installer/package decision, and final operator instructions"
            },
            new[]
            {
                "WinUI shell route smoke",
                "Core parity harness gates",
                "Migration Evidence review bundles",
                "Release readiness review gate"
            },
            BuildOperatorMachineEvidenceSummary(evidenceStatus),
            evidenceStatus.Items.Select(FormatOperatorMachineEvidenceItem).ToArray(),
            evidenceStatus.AllRequiredEvidenceReady,
            BuildGate2StrictValidationSummary(evidenceStatus),
            BuildPlanningProgressSummary(evidenceStatus),
            OverallMigrationEstimatePercent,
            PlanningChecklistCompletedItems,
            PlanningChecklistTotalItems,
            BuildMainlineReadinessSummary(mainlineStatus),
            mainlineStatus.CanRequestFormalHandoff,
            BuildFinalAuditSummary(finalAuditStatus),
            BuildFinalAuditStatusItems(finalAuditStatus),
            finalAuditStatus.IsSuccess,
            finalAuditReady,
            BuildFormalCutoverBlockerItems(evidenceStatus, gate8Status, finalAuditStatus),
            BuildFormalCutoverReadinessSummary(
                gate8Status,
                finalAuditStatus,
                formalCutoverReady,
                formalCutoverClearedBlockerCount),
            formalCutoverClearedBlockerCount,
            FormalCutoverTotalBlockerCount,
            formalCutoverReady);
    }

    /// <summary>
    /// Returns how many of the seven formal cutover blockers are cleared. With loaded final audit
    /// evidence, it counts the true entries from BuildFinalAuditCutoverReadiness, giving 0 to 7.
    /// Otherwise it adds one per passing check from the evidence and Gate 8 statuses. There are six
    /// such checks, so this path returns at most 6, and the fallback blocker list always shows its
    /// Gate 7 row as Blocked.
    /// </summary>
    private static int CountClearedFormalCutoverItems(
        WinUiMigrationOperatorMachineEvidenceStatus evidenceStatus,
        WinUiMigrationGate8FormalCutoverStatus gate8Status,
        WinUiMigrationFinalAuditResult finalAuditStatus)
    {
        // Once the audit has loaded, its flags decide the count entirely, and the evidence and
        // Gate 8 flags are ignored.
        if (HasFinalAuditEvidence(finalAuditStatus))
        {
            // Example: readiness {true, true, false, true, false, true, false} counts as 4.
            return BuildFinalAuditCutoverReadiness(finalAuditStatus).Count(ready => ready);
        }

        // Fallback counter. Each check below uses the same condition as one row of the fallback
        // list in BuildFormalCutoverBlockerItems, so keep the two in step when changing a
        // condition.
        var cleared = 0;

        if (evidenceStatus.AllRequiredEvidenceReady)
        {
            cleared++;
        }

        if (gate8Status.Gate8FormalCutoverReady)
        {
            cleared++;
        }

        if (gate8Status.Gate8ApprovalReady)
        {
            cleared++;
        }

        if (gate8Status.Gate8FinalReviewerSignoffArchived)
        {
            cleared++;
        }

        // The rollback archive check clears only when Gate 8 evidence has loaded and all three
        // production switches still report disabled. If any one is false, it is not counted.
        if (gate8Status.EvidenceLoaded &&
            gate8Status.ProductionWritesRemainDisabled &&
            gate8Status.WinUiRealInputRemainsDisabled &&
            gate8Status.ProductionCutoverCommandDisabled)
        {
            cleared++;
        }

        if (gate8Status.FormalCutoverAllowed)
        {
            cleared++;
        }

        // Example: evidence ready, Gate 8 approval ready and the rollback conditions met, with all
        // other flags false, returns 3.
        return cleared;
    }

    /// <summary>
    /// Produces the seven "Ready:" or "Blocked:" lines for the formal cutover blocker panel. When
    /// the final audit has loaded, it reuses BuildFinalAuditStatusItems, so the panel and the final
    /// audit items show identical text. Otherwise it builds the lines from the evidence and Gate 8
    /// statuses.
    /// </summary>
    private static string[] BuildFormalCutoverBlockerItems(
        WinUiMigrationOperatorMachineEvidenceStatus evidenceStatus,
        WinUiMigrationGate8FormalCutoverStatus gate8Status,
        WinUiMigrationFinalAuditResult finalAuditStatus)
    {
        // Uses the same precedence test as CountClearedFormalCutoverItems, so the list and the
        // count always come from the same source.
        if (HasFinalAuditEvidence(finalAuditStatus))
        {
            return BuildFinalAuditStatusItems(finalAuditStatus);
        }

        // The fallback rows follow the same order as the final audit rows (operator evidence,
        // pilot, implementation review, rollback archive, Gate 7, user acceptance, sign-off), so
        // the panel layout does not shift when audit evidence appears. The Gate 7 row is given a
        // constant false, so in this path it always reads Blocked.
        return new[]
        {
            FormatFormalCutoverItem(
                evidenceStatus.AllRequiredEvidenceReady,
                "real operator-machine evidence",
                "strict Ready=True operator-machine evidence bundle must be archived."),
            FormatFormalCutoverItem(
                gate8Status.Gate8FormalCutoverReady,
                "side-by-side pilot evidence",
                "Gate 8 aggregate readiness must pass from the formal cutover pipeline."),
            FormatFormalCutoverItem(
                gate8Status.Gate8ApprovalReady,
                "production cutover implementation review",
                "Gate 8 approval receipt must be strict Ready=True before implementation review."),
            FormatFormalCutoverItem(
                gate8Status.EvidenceLoaded &&
                    gate8Status.ProductionWritesRemainDisabled &&
                    gate8Status.WinUiRealInputRemainsDisabled &&
                    gate8Status.ProductionCutoverCommandDisabled,
                "rollback archive",
                "production writes, real input, and production cutover command must remain disabled while rollback evidence is reviewed."),
            FormatFormalCutoverItem(
                false,
                "Gate 7 rollback readiness",
                "Gate 7 post-cutover rollback readiness must archive all required review rows before formal cutover review."),
            FormatFormalCutoverItem(
                gate8Status.FormalCutoverAllowed,
                "user acceptance",
                "FormalCutoverAllowed=True must be present in the Gate 8 pipeline summary."),
            FormatFormalCutoverItem(
                gate8Status.Gate8FinalReviewerSignoffArchived,
                "final reviewer sign-off",
                "final reviewer sign-off must be recorded in the Gate 8 pipeline summary.")
        };
    }

    /// <summary>
    /// Formats mainline readiness as newline-separated "label: value" lines. Booleans are
    /// concatenated directly and render as True or False. Optional strings fall back to
    /// placeholders such as "none" or "(not resolved)" when null or blank. The three production
    /// switches print Disabled when their RemainDisabled flag is true. The lines naming the blocker
    /// list, verifier script and summary file are fixed text and are not read from the status.
    /// </summary>
    private static string BuildMainlineReadinessSummary(
        WinUiMigrationMainlineReadinessStatus status)
    {
        return string.Join(
            "\n",
            new[]
            {
                "Mainline readiness status: " +
                    FormatState(status.CanRequestFormalHandoff, "Ready", "Blocked"),
                "Summary evidence: " +
                    FormatState(status.EvidenceLoaded, "Loaded", "Missing"),
                "Summary path: " +
                    FormatOptional(status.SummaryPath, "(not resolved)"),
                "Gate 2 ready: " +
                    status.Gate2Ready,
                "Gate 2 archive ready: " +
                    status.Gate2ArchiveReady,
                "Gate 2 return packet: " +
                    FormatOptional(status.Gate2ReturnPacketSummaryStatus, "Missing"),
                "Gate 2 return packet ready: " +
                    status.Gate2ReturnPacketReady,
                "Gate 2 return packet missing files: " +
                    FormatGate2ReturnPacketMissingFiles(status),
                "Gate 2 return packet blocker: " +
                    FormatOptional(status.Gate2ReturnPacketReadyBlocker, "none"),
                "Gate 2 return packet missing file actions: " +
                    FormatOptional(status.Gate2ReturnPacketMissingRequiredFileActions, "none"),
                "Gate 2 return packet missing file destinations: " +
                    FormatOptional(status.Gate2ReturnPacketMissingRequiredFileDestinations, "none"),
                "Gate 2 return packet next action: " +
                    FormatOptional(status.Gate2ReturnPacketNextHumanAction, "none"),
                "Gate 2 return packet required result: ReturnPacketReady=True with Gate2StrictValidationReceiptReady=True",
                "Gate 2 return packet boundary: " +
                    FormatGate2ReturnPacketBoundary(status),
                "Gate 8 formal cutover ready: " +
                    status.Gate8FormalCutoverReady,
                "Gate 8 approval ready: " +
                    status.Gate8ApprovalReady,
                "Gate 8 final reviewer sign-off archived: " +
                    status.Gate8FinalReviewerSignoffArchived,
                "Formal cutover allowed: " +
                    status.FormalCutoverAllowed,
                "Final audit ready: " +
                    status.FinalAuditReady,
                "Final audit evidence archived: " +
                    status.FinalAuditEvidenceArchived,
                "Git worktree clean: " +
                    status.GitWorktreeClean,
                "Git HEAD tagged: " +
                    status.GitHeadTagged,
                "Mainline handoff ready: " +
                    status.MainlineHandoffReady,
                "Formal handoff allowed: " +
                    status.FormalHandoffAllowed,
                "Mainline blocked until strict ready: " +
                    status.MainlineBlockedUntilStrictReady,
                "Production writes: " +
                    FormatState(status.ProductionWritesRemainDisabled, "Disabled", "Enabled"),
                "Real input: " +
                    FormatState(status.WinUiRealInputRemainsDisabled, "Disabled", "Enabled"),
                "Production cutover command: " +
                    FormatState(status.ProductionCutoverCommandDisabled, "Disabled", "Enabled"),
                "Mainline blockers: Gate 2 operator evidence, Gate 7 rollback readiness, Gate 8 formal cutover, final audit, Git clean/tag, formal handoff",
                "Mainline readiness verifier: .\\Invoke-WinUIMainlineReadiness.ps1",
                "Mainline readiness summary: winui3_mainline_readiness_summary.tsv",
                "Stop reason: " +
                    FormatOptional(status.StopReason, "none"),
                "Message: " +
                    FormatOptional(status.Message, "none"),
                "Production boundary: summary status does not enable production writes, real input, or cutover commands"
            });
    }

    /// <summary>
    /// Returns "none" unless there is both a positive count and a non-blank file list; otherwise it
    /// prefixes the list with the count. Example: count 2 with list "a.tsv,b.txt" gives "2:
    /// a.tsv,b.txt". A zero or negative count hides any list text.
    /// </summary>
    private static string FormatGate2ReturnPacketMissingFiles(
        WinUiMigrationMainlineReadinessStatus status)
    {
        if (status.Gate2ReturnPacketMissingRequiredFileCount <= 0 ||
            string.IsNullOrWhiteSpace(status.Gate2ReturnPacketMissingRequiredFiles))
        {
            return "none";
        }

        return status.Gate2ReturnPacketMissingRequiredFileCount +
            ": " +
            status.Gate2ReturnPacketMissingRequiredFiles;
    }

    /// <summary>
    /// Renders six return packet flags as one semicolon-separated key=value line, such as
    /// "CreatesReadyEvidence=False; IsEvidence=False; ...". Each bool is written through its
    /// default ToString.
    /// </summary>
    private static string FormatGate2ReturnPacketBoundary(
        WinUiMigrationMainlineReadinessStatus status)
    {
        return "CreatesReadyEvidence=" +
            status.Gate2ReturnPacketCreatesReadyEvidence +
            "; IsEvidence=" +
            status.Gate2ReturnPacketIsEvidence +
            "; FormalCutoverAllowed=" +
            status.Gate2ReturnPacketFormalCutoverAllowed +
            "; ProductionWritesEnabled=" +
            status.Gate2ReturnPacketProductionWritesEnabled +
            "; WinUiRealInputEnabled=" +
            status.Gate2ReturnPacketWinUiRealInputEnabled +
            "; ProductionCutoverEnabled=" +
            status.Gate2ReturnPacketProductionCutoverEnabled;
    }

    /// <summary>
    /// Builds the final audit text block. Readiness is recomputed with the same IsSuccess guard as
    /// BuildStatus, so an unloaded audit prints "Final audit ready: False". The lines listing
    /// objectives, categories, artifacts, Gate 7 rows and rejected substitutes are fixed text and
    /// do not reflect which items are actually present.
    /// </summary>
    private static string BuildFinalAuditSummary(
        WinUiMigrationFinalAuditResult finalAuditStatus)
    {
        var finalAuditReady = finalAuditStatus.IsSuccess &&
            finalAuditStatus.FinalAuditReady;

        return string.Join(
            "\n",
            new[]
            {
                "Final audit evidence: " +
                    FormatState(finalAuditStatus.IsSuccess, "Loaded", "Missing"),
                "Final audit ready: " +
                    finalAuditReady,
                "Final audit summary path: " +
                    FormatOptional(finalAuditStatus.SummaryPath, "(not resolved)"),
                "Final audit review path: " +
                    FormatOptional(finalAuditStatus.ReviewPath, "(not resolved)"),
                "Final audit formal objectives: FinalAuditReady=True, Gate2OperatorEvidenceReady=True, WinFormsLineRealComparisonReady=True, Gate7PostCutoverRollbackReadinessReady=True, Gate8FormalCutoverApprovalEvidenceReady=True, ReleaseReadinessHandoffReady=True",
                "Final audit Gate 8 required: AllGate8PipelineStepsPassed=True, Gate8FormalCutoverReady=True, Gate8FormalCutoverApprovalReady=True, Gate8FinalReviewerSignoffArchived=True, WinFormsBaselineRollbackReviewExitCode=0; RequiredEvidenceCategories=real-operator-machine-evidence,side-by-side-pilot-evidence,production-cutover-implementation-review,rollback-archive,winforms-baseline-package-review,winforms-fallback-retention,user-acceptance,final-reviewer-signoff,production-cutover-command-disabled",
                "Final audit Gate 8 required evidence categories: real-operator-machine-evidence,side-by-side-pilot-evidence,production-cutover-implementation-review,rollback-archive,winforms-baseline-package-review,winforms-fallback-retention,user-acceptance,final-reviewer-signoff,production-cutover-command-disabled",
                "Final audit required artifacts: winui3_final_migration_audit_summary.txt, winui3_final_migration_audit_review.tsv",
                "Final audit Gate 7 required rows: post-cutover-rollback-readiness,release-readiness-review-ready,guarded-implementation-review-archived,post-cutover-smoke-reviewed,rollback-command-reviewed,rollback-runbook-execution-reviewed,archived-winforms-package-reviewed,restored-agt-validation-reviewed,operator-acceptance-record-reviewed,production-executable-identification-reviewed,incident-rollback-owner-recorded,reviewer-signoff-recorded,production-writes-disabled,real-input-disabled,production-cutover-command-disabled,winforms-fallback-artifacts-retained,fallback-retention-plan-reviewed",
                "Final audit rejected substitutes: local diagnostics,README-only archive setup,review-only bundles,source snapshots,source-only archives,hash-only notes,file hashes,checksums,parser self-test output,diagnostic-only output,unapproved tags,tag-only records,runtime/library .dll files,synthetic placeholders,templates,drafts,-AllowBlocked diagnostic runs,allowblocked evidence ID variants",
                "Final audit evidence ID: " +
                    FormatOptional(finalAuditStatus.EvidenceId, "(none)"),
                "Final audit reviewer: " +
                    FormatOptional(finalAuditStatus.ReviewerName, "(none)"),
                "Final audit stop reason: " +
                    FormatOptional(finalAuditStatus.StopReason, "none"),
                "Final audit message: " +
                    FormatOptional(finalAuditStatus.Message, "none"),
                "Final audit production boundary: final audit evidence does not enable production writes, real input, or cutover commands"
            });
    }

    /// <summary>
    /// Maps the seven readiness flags to display lines by index. The labels here must stay aligned
    /// with the order built in BuildFinalAuditCutoverReadiness. With no loaded audit, every flag is
    /// false, so all seven lines read Blocked while still showing evidence IDs or "(none)"
    /// placeholders.
    /// </summary>
    private static string[] BuildFinalAuditStatusItems(
        WinUiMigrationFinalAuditResult finalAuditStatus)
    {
        var readiness = BuildFinalAuditCutoverReadiness(
            finalAuditStatus);

        return new[]
        {
            FormatFormalCutoverItem(
                readiness[0],
                "real operator-machine evidence",
                "final audit requires OperatorMachineEvidenceReady=True and Gate2OperatorEvidenceReady=True; evidence ID=" +
                    FormatOptional(
                        finalAuditStatus.OperatorMachineEvidenceId,
                        "(none)") +
                    ". Formal objective: Gate2OperatorEvidenceReady=True."),
            FormatFormalCutoverItem(
                readiness[1],
                "side-by-side pilot evidence",
                "final audit requires SideBySidePilotEvidenceReady=True and WinFormsLineRealComparisonReady=True; evidence ID=" +
                    FormatOptional(
                        finalAuditStatus.SideBySidePilotEvidenceId,
                        "(none)") +
                    ". Formal objective: WinFormsLineRealComparisonReady=True with WinForms AGT.exe LINE real comparison evidence."),
            FormatFormalCutoverItem(
                readiness[2],
                "production cutover implementation review",
                "final audit requires ProductionCutoverImplementationReviewReady=True and Gate8FormalCutoverApprovalEvidenceReady=True; Gate 8 pipeline still owns formal approval; evidence ID=" +
                    FormatOptional(
                        finalAuditStatus.ProductionCutoverImplementationReviewEvidenceId,
                        "(none)") +
                    ". Formal objective: Gate8FormalCutoverApprovalEvidenceReady=True."),
            FormatFormalCutoverItem(
                readiness[3],
                "rollback archive",
                "final audit requires RollbackArchiveReady=True and fallback artifacts retained before formal cutover review."),
            FormatFormalCutoverItem(
                readiness[4],
                "Gate 7 rollback readiness",
                "final audit requires PostCutoverRollbackReadinessReady=True with the Gate 7 required review rows, production writes disabled, real input disabled, and production cutover command disabled."),
            FormatFormalCutoverItem(
                readiness[5],
                "user acceptance",
                "final audit requires UserProductionCutoverAcceptanceReady=True; evidence ID=" +
                    FormatOptional(
                        finalAuditStatus.UserAcceptanceEvidenceId,
                        "(none)") +
                    "."),
            FormatFormalCutoverItem(
                readiness[6],
                "final reviewer sign-off",
                "final audit requires ReviewerSignOffRecorded=True and ReleaseReadinessHandoffReady=True; reviewer=" +
                    FormatOptional(finalAuditStatus.ReviewerName, "(none)") +
                    ". Formal objective: ReleaseReadinessHandoffReady=True. Release tag is still enforced by mainline handoff readiness.")
        };
    }

    /// <summary>
    /// Returns a seven-element array with one flag per formal cutover blocker. Each flag requires a
    /// successful audit load plus the flags named in the matching line of
    /// BuildFinalAuditStatusItems. Index 4 is the strictest: it needs rollback readiness, all three
    /// disabled-production flags, a command that cannot execute and the must-remain-disabled
    /// marker.
    /// </summary>
    private static bool[] BuildFinalAuditCutoverReadiness(
        WinUiMigrationFinalAuditResult finalAuditStatus)
    {
        var hasFinalAuditEvidence = HasFinalAuditEvidence(finalAuditStatus);

        return new[]
        {
            hasFinalAuditEvidence &&
                finalAuditStatus.OperatorMachineEvidenceReady &&
                finalAuditStatus.Gate2OperatorEvidenceReady,
            hasFinalAuditEvidence &&
                finalAuditStatus.SideBySidePilotEvidenceReady &&
                finalAuditStatus.WinFormsLineRealComparisonReady,
            hasFinalAuditEvidence &&
                finalAuditStatus.ProductionCutoverImplementationReviewReady &&
                finalAuditStatus.Gate8FormalCutoverApprovalEvidenceReady,
            hasFinalAuditEvidence && finalAuditStatus.RollbackArchiveReady,
            hasFinalAuditEvidence &&
                finalAuditStatus.PostCutoverRollbackReadinessReady &&
                finalAuditStatus.ProductionWritesDisabled &&
                finalAuditStatus.RealInputDisabled &&
                finalAuditStatus.ProductionCutoverCommandDisabled &&
                !finalAuditStatus.WinUiProductionCutoverCommandCanExecute &&
                finalAuditStatus.WinUiProductionCutoverCommandMustRemainDisabled,
            hasFinalAuditEvidence && finalAuditStatus.UserProductionCutoverAcceptanceReady,
            hasFinalAuditEvidence &&
                finalAuditStatus.ReviewerSignOffRecorded &&
                finalAuditStatus.ReleaseReadinessHandoffReady
        };
    }

    /// <summary>
    /// Single definition of "audit evidence exists", used to choose between audit-based and
    /// fallback logic. It depends only on IsSuccess, not FinalAuditReady, so a loaded but not-ready
    /// audit still takes the audit path.
    /// </summary>
    private static bool HasFinalAuditEvidence(
        WinUiMigrationFinalAuditResult finalAuditStatus)
    {
        return finalAuditStatus.IsSuccess;
    }

    /// <summary>
    /// Builds the formal cutover text block. The first line uses the precomputed count: 3 gives
    /// "Formal cutover readiness: 3 of 7 blockers cleared". "Formal cutover command: Disabled" is
    /// printed whatever formalCutoverReady holds. Gate 8 and final audit values come from the
    /// status objects, while the script, result, role and boundary lines after them are constant
    /// text.
    /// </summary>
    private static string BuildFormalCutoverReadinessSummary(
        WinUiMigrationGate8FormalCutoverStatus gate8Status,
        WinUiMigrationFinalAuditResult finalAuditStatus,
        bool formalCutoverReady,
        int formalCutoverClearedBlockerCount)
    {
        return string.Join(
            "\n",
            new[]
            {
                $"Formal cutover readiness: {formalCutoverClearedBlockerCount} of {FormalCutoverTotalBlockerCount} blockers cleared",
                "Formal cutover ready: " +
                    formalCutoverReady,
                "Formal cutover command: Disabled",
                "Gate 8 pipeline evidence: " +
                    FormatState(gate8Status.EvidenceLoaded, "Loaded", "Missing"),
                "Gate 8 pipeline summary path: " +
                    FormatOptional(gate8Status.SummaryPath, "(not resolved)"),
                "Gate 8 pipeline stop reason: " +
                    FormatOptional(gate8Status.StopReason, "none"),
                "Gate 8 pipeline message: " +
                    FormatOptional(gate8Status.Message, "none"),
                "Final audit evidence: " +
                    FormatState(finalAuditStatus.IsSuccess, "Loaded", "Missing"),
                $"Final audit ready: {finalAuditStatus.IsSuccess && finalAuditStatus.FinalAuditReady}",
                "Final audit summary path: " +
                    FormatOptional(finalAuditStatus.SummaryPath, "(not resolved)"),
                "Final audit review path: " +
                    FormatOptional(finalAuditStatus.ReviewPath, "(not resolved)"),
                "Final audit formal objectives: FinalAuditReady=True, Gate2OperatorEvidenceReady=True, WinFormsLineRealComparisonReady=True, Gate7PostCutoverRollbackReadinessReady=True, Gate8FormalCutoverApprovalEvidenceReady=True, ReleaseReadinessHandoffReady=True",
                "Final audit Gate 8 required: AllGate8PipelineStepsPassed=True, Gate8FormalCutoverReady=True, Gate8FormalCutoverApprovalReady=True, Gate8FinalReviewerSignoffArchived=True, WinFormsBaselineRollbackReviewExitCode=0; RequiredEvidenceCategories=real-operator-machine-evidence,side-by-side-pilot-evidence,production-cutover-implementation-review,rollback-archive,winforms-baseline-package-review,winforms-fallback-retention,user-acceptance,final-reviewer-signoff,production-cutover-command-disabled",
                "Final audit Gate 8 required evidence categories: real-operator-machine-evidence,side-by-side-pilot-evidence,production-cutover-implementation-review,rollback-archive,winforms-baseline-package-review,winforms-fallback-retention,user-acceptance,final-reviewer-signoff,production-cutover-command-disabled",
                "Final audit required artifacts: winui3_final_migration_audit_summary.txt, winui3_final_migration_audit_review.tsv",
                "Final audit Gate 7 required rows: post-cutover-rollback-readiness,release-readiness-review-ready,guarded-implementation-review-archived,post-cutover-smoke-reviewed,rollback-command-reviewed,rollback-runbook-execution-reviewed,archived-winforms-package-reviewed,restored-agt-validation-reviewed,operator-acceptance-record-reviewed,production-executable-identification-reviewed,incident-rollback-owner-recorded,reviewer-signoff-recorded,production-writes-disabled,real-input-disabled,production-cutover-command-disabled,winforms-fallback-artifacts-retained,fallback-retention-plan-reviewed",
                "Final audit rejected substitutes: local diagnostics,README-only archive setup,review-only bundles,source snapshots,source-only archives,hash-only notes,file hashes,checksums,parser self-test output,diagnostic-only output,unapproved tags,tag-only records,runtime/library .dll files,synthetic placeholders,templates,drafts,-AllowBlocked diagnostic runs,allowblocked evidence ID variants",
                "Final audit stop reason: " +
                    FormatOptional(finalAuditStatus.StopReason, "none"),
                "Final audit message: " +
                    FormatOptional(finalAuditStatus.Message, "none"),
                "Final audit production boundary: final audit evidence does not enable production writes, real input, or cutover commands",
                "Gate 8 readiness gate: .\\Test-WinUIGate8FormalCutoverReadiness.ps1",
                "Gate 8 required result: Gate8FormalCutoverReady=True without -AllowBlocked",
                "Gate 8 current state: Blocked until archive strict validation and strict evidence index validation both pass",
                "Gate 8 archive validator: .\\Test-WinUIGate8FormalCutoverArchive.ps1",
                "Gate 8 archive result: Gate8FormalCutoverArchiveReady=True before evidence index acceptance",
                "Gate 8 archive role: strict non-README archive validation; not Gate8FormalCutoverReady=True by itself",
                "Gate 8 evidence index validator: .\\Test-WinUIGate8FormalCutoverEvidenceIndex.ps1",
                "Gate 8 evidence index result: Gate8FormalCutoverEvidenceIndexReady=True after archive strict validation",
                "Gate 8 evidence index role: strict Ready=True evidence index validation; not Gate8FormalCutoverReady=True by itself",
                "Gate 8 approval receipt validator: .\\Test-WinUIGate8FormalCutoverApprovalReceipt.ps1",
                "Gate 8 approval receipt result: Gate8FormalCutoverApprovalReady=True after aggregate readiness and explicit approval",
                "Gate 8 approval receipt role: strict explicit-approval validation; not a cutover command",
                "Gate 8 approval receipt artifact: gate8_formal_cutover_approval_receipt_template.tsv",
                "Gate 8 approval receipt command metadata: Gate8ApprovalReceiptValidationCommand must use strict readiness without -AllowBlocked",
                "Gate 8 approval receipt safety: TemplateIsEvidence=False; ApprovalReceiptCreatesReadyEvidence=False",
                "Gate 8 approval receipt handoff: copy gate8_formal_cutover_approval_receipt_template.tsv before filling OperatorValue cells",
                "Gate 8 approval receipt evidence boundary: strict receipt validation cannot replace real archived Gate 8 evidence",
                "Gate 8 approval receipt final boundary: separate explicit approval is still required after Gate8FormalCutoverApprovalReady=True",
                "Gate 8 approval receipt sequence: archive evidence, pass aggregate readiness, validate receipt, then record final approval",
                "Gate 8 approval receipt blocked state: Gate8FormalCutoverApprovalReady=False until strict prerequisites and final approval are complete",
                "Gate 8 approval receipt production boundary: receipt validation does not enable production writes, real input, or cutover commands",
                "Gate 8 final approval record: final-reviewer-signoff archive must contain signed approval evidence before cutover proposal",
                "Gate 8 final approval record state: FinalReviewerSignoffArchived=False; approval receipt alone is not final approval",
                "Gate 8 final approval record boundary: final approval capture is review-only and does not enable production cutover",
                "Gate 8 final reviewer sign-off validator: .\\Test-WinUIGate8FinalReviewerSignoffArchive.ps1",
                "Gate 8 final reviewer sign-off result: Gate8FinalReviewerSignoffArchived=True after approval receipt validation and signed archive evidence",
                "Gate 8 final reviewer sign-off role: strict final approval archive validation; not a cutover command",
                "Gate 8 blocker ledger: .\\Test-WinUIGate8FormalCutoverBlockerLedger.ps1",
                "Gate 8 blocker ledger result: Gate8FormalCutoverBlockerLedgerReady=False; LedgerCreatesReadyEvidence=False",
                "Gate 8 blocker ledger role: review-only blocker map; not Gate8FormalCutoverReady=True evidence",
                "Gate 8 single-entry pipeline: .\\Invoke-WinUIFormalCutoverGate8.ps1",
                "Gate 8 pipeline result: FormalCutoverAllowed=True only after readiness, approval receipt, WinForms AGT.exe baseline package review, WinForms AGT.exe fallback retention review, and final reviewer sign-off pass",
                "Gate 8 pipeline boundary: diagnostic output is review-only and does not enable production cutover",
                "Gate 8 pipeline summary: winui3_gate8_formal_cutover_pipeline_summary.tsv",
                "Readiness source: Dashboard blockers and final migration audit must both clear before a separate guarded production implementation review."
            });
    }

    /// <summary>
    /// Composes one blocker line as "Ready: label - detail" or "Blocked: label - detail". Every
    /// blocker list in this class goes through here, so the prefix format stays uniform.
    /// </summary>
    private static string FormatFormalCutoverItem(
        bool ready,
        string label,
        string detail)
    {
        var state = ready ? "Ready" : "Blocked";
        return state + ": " + label + " - " + detail;
    }

    /// <summary>
    /// Builds the planning progress block. The percentage and checklist counts come from the class
    /// constants, not from evidence, and only the primary blocker line changes with
    /// AllRequiredEvidenceReady. With the current constants, the checklist line reads "849 of 1038
    /// items complete (82%)".
    /// </summary>
    private static string BuildPlanningProgressSummary(
        WinUiMigrationOperatorMachineEvidenceStatus evidenceStatus)
    {
        return string.Join(
            "\n",
            new[]
            {
                $"Overall migration estimate: about {OverallMigrationEstimatePercent}% locally prepared; formal cutover remains blocked",
                $"Parity checklist: {PlanningChecklistCompletedItems} of {PlanningChecklistTotalItems} items complete ({PlanningChecklistPercent}%)",
                "Primary blocker: " +
                    FormatState(
                        evidenceStatus.AllRequiredEvidenceReady,
                        "Gate 2 real operator-machine evidence is ready for field acceptance review",
                        "Gate 2 real operator-machine evidence is not Ready=True yet"),
                "Mainline posture: WinUI 3 remains review-only until Gate 2 operator evidence, Gate 7 rollback readiness, Gate 8 approval, and final audit evidence are archived.",
                "Mainline build: AGT WinUI and AGT core parity build locally while WinForms AGT.exe remains the rollback baseline.",
                "Mainline readiness verifier: .\\Test-WinUIDashboardProgressSnapshot.ps1 and .\\Test-WinUIReviewOnlyGuardrails.ps1 lock the local migration status.",
                "Mainline baseline boundary: WinUI migration artifacts stay separate from WinForms AGT.exe until formal cutover.",
                "Mainline evidence focus: collect Gate 2 operator-machine evidence, WinForms LINE real comparison, Gate 7 rollback readiness, Gate 8 approval archives, final audit, and field acceptance records.",
                "Mainline final audit bridge: Dashboard reads final migration audit evidence and keeps formal cutover blocked until FinalAuditReady=True plus Gate2OperatorEvidenceReady=True, WinFormsLineRealComparisonReady=True, Gate7PostCutoverRollbackReadinessReady=True, Gate8FormalCutoverApprovalEvidenceReady=True, and ReleaseReadinessHandoffReady=True.",
                "Mainline final audit boundary: final audit evidence does not enable production writes, real input, or cutover commands.",
                "Mainline dirty-branch boundary: dirty or untagged branches remain blocked and do not enable Gate 2, field acceptance, production writes, real input, or cutover.",
                "Mainline handoff gate: clean branch, exact Git tag, strict Gate 2 operator evidence, WinForms LINE real comparison, Gate 7 rollback readiness, Gate 8 final reviewer sign-off, and final audit readiness are required before formal handoff.",
                "Mainline review boundary: local readiness does not mean Gate 2 Ready=True, field acceptance, production writes, real input, or cutover.",
                "Mainline next action: collect real operator-machine evidence, WinForms LINE comparison, Gate 7 rollback readiness, strict Gate 8 evidence, and final audit records before guarded production work.",
                "Release posture: review-only; production writes, real input, and production cutover remain disabled"
            });
    }

    /// <summary>
    /// Builds the Gate 2 strict validation guidance. Every line is fixed text except the last,
    /// which switches between ready and blocked wording on AllRequiredEvidenceReady.
    /// </summary>
    private static string BuildGate2StrictValidationSummary(
        WinUiMigrationOperatorMachineEvidenceStatus evidenceStatus)
    {
        return string.Join(
            "\n",
            new[]
            {
                "Strict validator: .\\Test-WinUIOperatorEvidence.ps1",
                "Required result: Ready=True without -AllowBlocked",
                "Preparation package: Prepare-WinUIOperatorEvidence.ps1 is an action package, not Ready=True evidence.",
                "Status bundle: Save or load only as review evidence after strict validation.",
                "Gate 2 transfer receipt: .\\Test-WinUIOperatorEvidencePrepPackageTransferReceipt.ps1",
                "Gate 2 transfer receipt result: TransferReceiptReady=True before package transfer acceptance",
                "Gate 2 transfer receipt role: transfer integrity only; not Ready=True operator evidence",
                "Gate 2 LINE capture export: .\\Export-WinUILineCaptureEvidence.ps1",
                "Gate 2 LINE capture default export: .\\Export-WinUILineCaptureEvidence.ps1 -UseDefaultOperatorFolder",
                "Gate 2 LINE capture export result: line_capture_parity_gate.txt is written only after Core LINE capture parity gate passes",
                "Gate 2 LINE capture export boundary: export does not create Environment Smoke Matrix evidence, Gate 2 Ready=True, or enable WinUI real input",
                "Gate 2 environment smoke matrix export: .\\Export-WinUIEnvironmentSmokeMatrixEvidence.ps1",
                "Gate 2 environment smoke matrix default export: .\\Export-WinUIEnvironmentSmokeMatrixEvidence.ps1 -UseDefaultOperatorFolder",
                "Gate 2 environment smoke matrix export result: environment_smoke_matrix.tsv and environment_smoke_matrix_summary.txt are written only after Core environment smoke matrix gate passes",
                "Gate 2 environment smoke matrix export boundary: export does not create WinForms LINE Capture evidence, Gate 2 Ready=True, or enable WinUI real input",
                "Gate 2 operator package environment handoff: Prepare-WinUIOperatorEvidence.ps1 includes the Environment Smoke Matrix export command",
                "Gate 2 operator package environment manifest: EnvironmentSmokeMatrixEvidenceExportCommand and EnvironmentSmokeMatrixEvidenceDefaultExportCommand",
                "Gate 2 operator package environment boundary: handoff package is review-only and cannot create Ready=True, WinForms LINE Capture evidence, or enable WinUI real input",
                "Gate 2 next operator action: collect EnvironmentSmokeMatrixEvidence and LineCaptureEvidence on the real operator machine",
                "Gate 2 next validation command: .\\Test-WinUIOperatorEvidence.ps1 without -AllowBlocked must report Ready=True",
                "Gate 2 next evidence archive: copy the strict Ready=True status bundle before any field acceptance review",
                "Gate 2 next boundary: next-action guidance does not enable WinUI real input, field acceptance, or production cutover",
                "Current Gate 2 state: " +
                    FormatState(
                        evidenceStatus.AllRequiredEvidenceReady,
                        "Ready for field acceptance review",
                        "Blocked until real Environment Smoke Matrix and WinForms LINE Capture evidence are ready")
            });
    }

    /// <summary>
    /// Builds the operator-machine evidence block from the readiness flag and the three production
    /// switches, followed by the service's own message as the last line. string.Join treats a null
    /// message as empty, so the block then ends with a blank line instead of throwing.
    /// </summary>
    private static string BuildOperatorMachineEvidenceSummary(
        WinUiMigrationOperatorMachineEvidenceStatus evidenceStatus)
    {
        return string.Join(
            "\n",
            new[]
            {
                "Read-only evidence folder check: Enabled",
                "Evidence readiness: " +
                    FormatState(
                        evidenceStatus.AllRequiredEvidenceReady,
                        "Ready for field acceptance review",
                        "Waiting for real operator-machine evidence"),
                "Production writes: " +
                    FormatState(
                        evidenceStatus.ProductionWritesRemainDisabled,
                        "Disabled",
                        "Enabled"),
                "Real input: " +
                    FormatState(
                        evidenceStatus.WinUiRealInputRemainsDisabled,
                        "Disabled",
                        "Enabled"),
                "Production cutover command: " +
                    FormatState(
                        evidenceStatus.ProductionCutoverCommandDisabled,
                        "Disabled",
                        "Enabled"),
                evidenceStatus.Message
            });
    }

    /// <summary>
    /// Formats one evidence item as a single line. The status is three-way: Ready wins, then Loaded
    /// gives "loaded; review needed", and anything else is "missing or blocked". Blank evidence IDs
    /// and stop reasons get placeholders, while DirectoryPath and Detail are inserted as they are,
    /// and a null one concatenates as empty text.
    /// </summary>
    private static string FormatOperatorMachineEvidenceItem(
        WinUiMigrationOperatorMachineEvidenceStatusItem item)
    {
        var status = item.Ready
            ? "ready"
            : item.Loaded
                ? "loaded; review needed"
                : "missing or blocked";
        var evidenceId = string.IsNullOrWhiteSpace(item.EvidenceId)
            ? "no evidence ID"
            : item.EvidenceId;
        var stopReason = string.IsNullOrWhiteSpace(item.StopReason)
            ? "none"
            : item.StopReason;

        // Example: a loaded but not ready item labelled "Smoke" with ID "E1" and a blank reason
        // gives "Smoke: loaded; review needed; folder=...; evidence=E1; reason=none; " followed by
        // the detail.
        return item.Label + ": " + status + "; folder=" + item.DirectoryPath + "; evidence=" + evidenceId + "; reason=" + stopReason + "; " + item.Detail;
    }

    /// <summary>
    /// Picks one of two captions. Callers rely on it so that a flag meaning "still disabled" prints
    /// Disabled when true and Enabled when false.
    /// </summary>
    private static string FormatState(
        bool passed,
        string passedText,
        string failedText)
    {
        return passed ? passedText : failedText;
    }

    /// <summary>
    /// Substitutes the fallback for null, empty or whitespace-only values, so a value made only of
    /// spaces prints as the placeholder rather than as blank text.
    /// </summary>
    private static string FormatOptional(
        string value,
        string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }
}
