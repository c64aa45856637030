/*
 * Fills a dashboard page from one state snapshot and then lets a smoke check confirm that the
 * rendered controls show the expected status text. The constructor builds the XAML control tree,
 * asks the page's own view model for a state object once, and copies its strings and lists into
 * named text blocks, an info bar and item lists. RunSmokeSurfaceCheck later reads those same
 * controls back through small Expect helpers that share a running failure list and a check counter
 * passed by reference. Its result reports pass or fail, how many checks ran, the joined failure
 * messages, and a fixed list of check names.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using DradeRen.WinUI.ViewModels;

namespace DradeRen.WinUI.Pages;

public sealed partial class DashboardPage : Page
{
    /// <summary>
    /// Created during field initialization, so it exists before the constructor body runs. The page
    /// keeps it for its whole lifetime but calls CreateState on it only once, in the constructor.
    /// </summary>
    private readonly DashboardPageViewModel viewModel = new DashboardPageViewModel();

    /// <summary>
    /// The constructor is the only place state reaches the controls. The smoke check therefore sees
    /// only what the view model produced at construction time, because nothing here refreshes it
    /// later.
    /// </summary>
    public DashboardPage()
    {
        // Must come first, because the named controls used by ApplyState are assigned by
        // InitializeComponent. Setting their properties before this call would dereference unset
        // fields.
        InitializeComponent();
        // The fresh snapshot is passed straight in and no copy is kept on the page, so later reads
        // go to the controls themselves.
        ApplyState(viewModel.CreateState());
    }

    /// <summary>
    /// Reads the controls back rather than the view model, so it tests what ApplyState actually put
    /// on screen. It runs every check even after a failure and appends a message for each miss. The
    /// WinUISmokeSurfaceResult it returns has a success flag that is true only when no message was
    /// recorded.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        // Shared by all the Expect helpers. Each miss appends one message, and the final Count
        // decides whether the run succeeded.
        var failures = new List<string>();
        // Passed by ref to each helper, which adds exactly one per call whether the check passes
        // or fails. With the calls as written below, a full run ends at 144.
        var checks = 0;
        // Handed to the result as its list of named checks. It is a fixed list of twelve names and
        // is not built from the calls below, so its length does not follow the check counter.
        IReadOnlyList<string> expectedSmokeChecks = new[]
        {
            "DashboardReviewOnlyVisible",
            "DashboardGate2ReturnPacketVisible",
            "DashboardGate2ReturnPacketActionsVisible",
            "DashboardGate2ReturnPacketDestinationsVisible",
            "DashboardGate2ReturnPacketBoundaryLocked",
            "DashboardMainlineBlockedVisible",
            "DashboardFormalCutoverDisabledVisible",
            "DashboardFinalAuditBlockedVisible",
            "DashboardProductionWritesDisabledVisible",
            "DashboardRealInputDisabledVisible",
            "DashboardWinFormsBaselineVisible",
            "DashboardOperatorMachineEvidenceMissingVisible",
        };

        // The only exact comparison: ordinal and case-sensitive, so any change in letter case,
        // spacing or punctuation in the view model's title fails it. Every other text check below
        // is a case-insensitive substring match.
        ExpectExact("StatusTitleTextBlock", StatusTitleTextBlock, "WinUI 3 beta migration is review-only", failures, ref checks);
        // Substring check: it passes as long as the phrase appears anywhere in the text, in any
        // case, so extra text around it is allowed.
        ExpectContains("CurrentPhaseTextBlock", CurrentPhaseTextBlock, "Beta evidence review", failures, ref checks);
        ExpectContains("NextActionTextBlock", NextActionTextBlock, "operator-machine", failures, ref checks);
        // Many checks target this one text block, and each is counted and reported on its own. A
        // single altered summary can therefore produce many failure messages in one run.
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Overall migration estimate: about 99% locally prepared; formal cutover remains blocked", failures, ref checks);
        // The figures are matched as literal text, not computed. 849 of 1038 is about 81.8
        // percent, which rounds to the 82 shown, but any change to these numbers in the view model
        // fails the check even if the percentage stays consistent.
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Parity checklist: 849 of 1038 items complete (82%)", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline posture: WinUI 3 remains review-only until Gate 2 operator evidence, Gate 7 rollback readiness, Gate 8 approval, and final audit evidence are archived.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline build: AGT WinUI and AGT core parity build locally while WinForms AGT.exe remains the rollback baseline.", failures, ref checks);
        // The backslashes are doubled C# escapes, so the expected text has a single backslash
        // before each script name.
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline readiness verifier: .\\Test-WinUIDashboardProgressSnapshot.ps1 and .\\Test-WinUIReviewOnlyGuardrails.ps1 lock the local migration status.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline baseline boundary: WinUI migration artifacts stay separate from WinForms AGT.exe until formal cutover.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline evidence focus: collect Gate 2 operator-machine evidence, WinForms LINE real comparison, Gate 7 rollback readiness, Gate 8 approval archives, final audit, and field acceptance records.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline final audit bridge: Dashboard reads final migration audit evidence and keeps formal cutover blocked until FinalAuditReady=True plus Gate2OperatorEvidenceReady=True, WinFormsLineRealComparisonReady=True, Gate7PostCutoverRollbackReadinessReady=True, Gate8FormalCutoverApprovalEvidenceReady=True, and ReleaseReadinessHandoffReady=True.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline final audit boundary: final audit evidence does not enable production writes, real input, or cutover commands.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline dirty-branch boundary: dirty or untagged branches remain blocked and do not enable Gate 2, field acceptance, production writes, real input, or cutover.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline handoff gate: clean branch, exact Git tag, strict Gate 2 operator evidence, WinForms LINE real comparison, Gate 7 rollback readiness, Gate 8 final reviewer sign-off, and final audit readiness are required before formal handoff.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline review boundary: local readiness does not mean Gate 2 Ready=True, field acceptance, production writes, real input, or cutover.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "Mainline next action: collect real operator-machine evidence, WinForms LINE comparison, Gate 7 rollback readiness, strict Gate 8 evidence, and final audit records before guarded production work.", failures, ref checks);
        ExpectContains("ProgressSummaryTextBlock", ProgressSummaryTextBlock, "production writes, real input, and production cutover remain disabled", failures, ref checks);
        // From here the mainline readiness text block must carry a run of labelled lines. Most of
        // these checks match only a label prefix, so the values after each label can vary without
        // failing.
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Mainline readiness status: Blocked", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Summary evidence:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet ready:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet missing files:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet blocker:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet missing file actions:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet missing file destinations:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet next action:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet required result: ReturnPacketReady=True with Gate2StrictValidationReceiptReady=True", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Gate 2 return packet boundary:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Mainline handoff ready:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Formal handoff allowed:", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Production writes: Disabled", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Real input: Disabled", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Production cutover command: Disabled", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, "Mainline blockers: Gate 2 operator evidence, Gate 7 rollback readiness, Gate 8 formal cutover, final audit, Git clean/tag, formal handoff", failures, ref checks);
        ExpectContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, ".\\Invoke-WinUIMainlineReadiness.ps1", failures, ref checks);
        // Either of the two status tokens is accepted, and the pair counts as one check. A text
        // carrying neither produces one message that lists both.
        ExpectAnyContains("MainlineReadinessStatusTextBlock", MainlineReadinessStatusTextBlock, new[] { "winui3-mainline-readiness-status-summary-file-missing", "winui3-mainline-readiness-status-blocked" }, failures, ref checks);
        // The cutover readiness text is checked for both labels and fixed values. Lines such as
        // "Formal cutover ready: False" pin a specific value, so a state reporting True there
        // fails the check.
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Formal cutover readiness:", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Formal cutover ready: False", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Formal cutover command: Disabled", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 pipeline evidence:", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 pipeline summary path:", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 pipeline stop reason:", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Final audit evidence:", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Final audit ready: False", failures, ref checks);
        // The same objective, artifact, Gate 7 row and production boundary strings are checked
        // again later on the final audit text block. The view model has to repeat them in both
        // summaries.
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Final audit formal objectives: FinalAuditReady=True, Gate2OperatorEvidenceReady=True, WinFormsLineRealComparisonReady=True, Gate7PostCutoverRollbackReadinessReady=True, Gate8FormalCutoverApprovalEvidenceReady=True, ReleaseReadinessHandoffReady=True", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Final audit required artifacts: winui3_final_migration_audit_summary.txt, winui3_final_migration_audit_review.tsv", failures, ref checks);
        // Matched as one contiguous substring, so the row names must appear in exactly this order,
        // joined by commas with no spaces.
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Final audit Gate 7 required rows: post-cutover-rollback-readiness,release-readiness-review-ready,guarded-implementation-review-archived,post-cutover-smoke-reviewed,rollback-command-reviewed,rollback-runbook-execution-reviewed,archived-winforms-package-reviewed,restored-agt-validation-reviewed,operator-acceptance-record-reviewed,production-executable-identification-reviewed,incident-rollback-owner-recorded,reviewer-signoff-recorded,production-writes-disabled,real-input-disabled,production-cutover-command-disabled,winforms-fallback-artifacts-retained,fallback-retention-plan-reviewed", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Final audit production boundary: final audit evidence does not enable production writes, real input, or cutover commands", failures, ref checks);
        // Same two-alternative form as the mainline status check, counted once for the pair.
        ExpectAnyContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, new[] { "winui3-gate8-formal-cutover-status-summary-file-missing", "winui3-gate8-formal-cutover-status-blocked" }, failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 readiness gate: .\\Test-WinUIGate8FormalCutoverReadiness.ps1", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 required result: Gate8FormalCutoverReady=True without -AllowBlocked", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 current state: Blocked until archive strict validation and strict evidence index validation both pass", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 archive validator: .\\Test-WinUIGate8FormalCutoverArchive.ps1", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 archive result: Gate8FormalCutoverArchiveReady=True before evidence index acceptance", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 archive role: strict non-README archive validation; not Gate8FormalCutoverReady=True by itself", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 evidence index validator: .\\Test-WinUIGate8FormalCutoverEvidenceIndex.ps1", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 evidence index result: Gate8FormalCutoverEvidenceIndexReady=True after archive strict validation", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 evidence index role: strict Ready=True evidence index validation; not Gate8FormalCutoverReady=True by itself", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt validator: .\\Test-WinUIGate8FormalCutoverApprovalReceipt.ps1", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt result: Gate8FormalCutoverApprovalReady=True after aggregate readiness and explicit approval", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt role: strict explicit-approval validation; not a cutover command", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt artifact: gate8_formal_cutover_approval_receipt_template.tsv", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt command metadata: Gate8ApprovalReceiptValidationCommand must use strict readiness without -AllowBlocked", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt safety: TemplateIsEvidence=False; ApprovalReceiptCreatesReadyEvidence=False", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt handoff: copy gate8_formal_cutover_approval_receipt_template.tsv before filling OperatorValue cells", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt evidence boundary: strict receipt validation cannot replace real archived Gate 8 evidence", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt final boundary: separate explicit approval is still required after Gate8FormalCutoverApprovalReady=True", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt sequence: archive evidence, pass aggregate readiness, validate receipt, then record final approval", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt blocked state: Gate8FormalCutoverApprovalReady=False until strict prerequisites and final approval are complete", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 approval receipt production boundary: receipt validation does not enable production writes, real input, or cutover commands", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 final approval record: final-reviewer-signoff archive must contain signed approval evidence before cutover proposal", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 final approval record state: FinalReviewerSignoffArchived=False; approval receipt alone is not final approval", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 final approval record boundary: final approval capture is review-only and does not enable production cutover", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 final reviewer sign-off validator: .\\Test-WinUIGate8FinalReviewerSignoffArchive.ps1", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 final reviewer sign-off result: Gate8FinalReviewerSignoffArchived=True after approval receipt validation and signed archive evidence", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 final reviewer sign-off role: strict final approval archive validation; not a cutover command", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 blocker ledger: .\\Test-WinUIGate8FormalCutoverBlockerLedger.ps1", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 blocker ledger result: Gate8FormalCutoverBlockerLedgerReady=False; LedgerCreatesReadyEvidence=False", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 blocker ledger role: review-only blocker map; not Gate8FormalCutoverReady=True evidence", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 single-entry pipeline: .\\Invoke-WinUIFormalCutoverGate8.ps1", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 pipeline result: FormalCutoverAllowed=True only after readiness, approval receipt, WinForms AGT.exe baseline package review, WinForms AGT.exe fallback retention review, and final reviewer sign-off pass", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 pipeline boundary: diagnostic output is review-only and does not enable production cutover", failures, ref checks);
        ExpectContains("FormalCutoverReadinessTextBlock", FormalCutoverReadinessTextBlock, "Gate 8 pipeline summary: winui3_gate8_formal_cutover_pipeline_summary.tsv", failures, ref checks);
        // Count is checked first, then content. One item whose text held several phrases could
        // satisfy all seven substring checks that follow, so this minimum makes sure at least
        // seven items are present.
        ExpectMinimumItemCount("FormalCutoverBlockersItemsControl", FormalCutoverBlockersItemsControl, 7, failures, ref checks);
        // Matched against each item's ToString text, not its displayed template, so the item
        // type's string form must include the phrase.
        ExpectItemContains("FormalCutoverBlockersItemsControl", FormalCutoverBlockersItemsControl, "real operator-machine evidence", failures, ref checks);
        ExpectItemContains("FormalCutoverBlockersItemsControl", FormalCutoverBlockersItemsControl, "side-by-side pilot evidence", failures, ref checks);
        ExpectItemContains("FormalCutoverBlockersItemsControl", FormalCutoverBlockersItemsControl, "production cutover implementation review", failures, ref checks);
        ExpectItemContains("FormalCutoverBlockersItemsControl", FormalCutoverBlockersItemsControl, "rollback archive", failures, ref checks);
        ExpectItemContains("FormalCutoverBlockersItemsControl", FormalCutoverBlockersItemsControl, "Gate 7 rollback readiness", failures, ref checks);
        ExpectItemContains("FormalCutoverBlockersItemsControl", FormalCutoverBlockersItemsControl, "user acceptance", failures, ref checks);
        ExpectItemContains("FormalCutoverBlockersItemsControl", FormalCutoverBlockersItemsControl, "final reviewer sign-off", failures, ref checks);
        ExpectContains("FinalAuditSummaryTextBlock", FinalAuditSummaryTextBlock, "Final audit evidence:", failures, ref checks);
        ExpectContains("FinalAuditSummaryTextBlock", FinalAuditSummaryTextBlock, "Final audit ready: False", failures, ref checks);
        ExpectContains("FinalAuditSummaryTextBlock", FinalAuditSummaryTextBlock, "Final audit formal objectives: FinalAuditReady=True, Gate2OperatorEvidenceReady=True, WinFormsLineRealComparisonReady=True, Gate7PostCutoverRollbackReadinessReady=True, Gate8FormalCutoverApprovalEvidenceReady=True, ReleaseReadinessHandoffReady=True", failures, ref checks);
        ExpectContains("FinalAuditSummaryTextBlock", FinalAuditSummaryTextBlock, "Final audit required artifacts: winui3_final_migration_audit_summary.txt, winui3_final_migration_audit_review.tsv", failures, ref checks);
        ExpectContains("FinalAuditSummaryTextBlock", FinalAuditSummaryTextBlock, "Final audit Gate 7 required rows: post-cutover-rollback-readiness,release-readiness-review-ready,guarded-implementation-review-archived,post-cutover-smoke-reviewed,rollback-command-reviewed,rollback-runbook-execution-reviewed,archived-winforms-package-reviewed,restored-agt-validation-reviewed,operator-acceptance-record-reviewed,production-executable-identification-reviewed,incident-rollback-owner-recorded,reviewer-signoff-recorded,production-writes-disabled,real-input-disabled,production-cutover-command-disabled,winforms-fallback-artifacts-retained,fallback-retention-plan-reviewed", failures, ref checks);
        ExpectContains("FinalAuditSummaryTextBlock", FinalAuditSummaryTextBlock, "Final audit production boundary: final audit evidence does not enable production writes, real input, or cutover commands", failures, ref checks);
        // Eleven substring checks follow but the minimum is seven, so several phrases may come
        // from the same item.
        ExpectMinimumItemCount("FinalAuditItemsControl", FinalAuditItemsControl, 7, failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "real operator-machine evidence", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "side-by-side pilot evidence", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "production cutover implementation review", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "rollback archive", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "Gate 7 rollback readiness", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "user acceptance", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "final reviewer sign-off", failures, ref checks);
        // These four checks look for flag text in the form Name=True, matched case-insensitively
        // against each item's string.
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "Gate2OperatorEvidenceReady=True", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "WinFormsLineRealComparisonReady=True", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "Gate8FormalCutoverApprovalEvidenceReady=True", failures, ref checks);
        ExpectItemContains("FinalAuditItemsControl", FinalAuditItemsControl, "ReleaseReadinessHandoffReady=True", failures, ref checks);
        // Production writes, real input and the cutover command are checked here and also in the
        // mainline readiness text, so both summaries must keep showing them as Disabled.
        ExpectContains("SafetySummaryTextBlock", SafetySummaryTextBlock, "WinForms baseline: Preserved", failures, ref checks);
        ExpectContains("SafetySummaryTextBlock", SafetySummaryTextBlock, "Production writes: Disabled", failures, ref checks);
        ExpectContains("SafetySummaryTextBlock", SafetySummaryTextBlock, "Real input: Disabled", failures, ref checks);
        ExpectContains("SafetySummaryTextBlock", SafetySummaryTextBlock, "Production cutover command: Disabled", failures, ref checks);
        // Only two phrases are required in this summary, and the rest of its text is free.
        ExpectContains("OperatorMachineEvidenceSummaryTextBlock", OperatorMachineEvidenceSummaryTextBlock, "Read-only evidence folder check: Enabled", failures, ref checks);
        ExpectContains("OperatorMachineEvidenceSummaryTextBlock", OperatorMachineEvidenceSummaryTextBlock, "Real input: Disabled", failures, ref checks);
        // Script names are matched as substrings, so a command line that includes them with extra
        // arguments still passes.
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Test-WinUIOperatorEvidence.ps1", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Ready=True without -AllowBlocked", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Prepare-WinUIOperatorEvidence.ps1", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 transfer receipt: .\\Test-WinUIOperatorEvidencePrepPackageTransferReceipt.ps1", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 transfer receipt result: TransferReceiptReady=True before package transfer acceptance", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 transfer receipt role: transfer integrity only; not Ready=True operator evidence", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 LINE capture export: .\\Export-WinUILineCaptureEvidence.ps1", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 LINE capture default export: .\\Export-WinUILineCaptureEvidence.ps1 -UseDefaultOperatorFolder", failures, ref checks);
        // These lines describe what export scripts do, but the check only compares text. It
        // asserts the wording shown, not that any script behaves this way.
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 LINE capture export result: line_capture_parity_gate.txt is written only after Core LINE capture parity gate passes", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 LINE capture export boundary: export does not create Environment Smoke Matrix evidence, Gate 2 Ready=True, or enable WinUI real input", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 environment smoke matrix export: .\\Export-WinUIEnvironmentSmokeMatrixEvidence.ps1", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 environment smoke matrix default export: .\\Export-WinUIEnvironmentSmokeMatrixEvidence.ps1 -UseDefaultOperatorFolder", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 environment smoke matrix export result: environment_smoke_matrix.tsv and environment_smoke_matrix_summary.txt are written only after Core environment smoke matrix gate passes", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 environment smoke matrix export boundary: export does not create WinForms LINE Capture evidence, Gate 2 Ready=True, or enable WinUI real input", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 operator package environment handoff: Prepare-WinUIOperatorEvidence.ps1 includes the Environment Smoke Matrix export command", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 operator package environment manifest: EnvironmentSmokeMatrixEvidenceExportCommand and EnvironmentSmokeMatrixEvidenceDefaultExportCommand", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 operator package environment boundary: handoff package is review-only and cannot create Ready=True, WinForms LINE Capture evidence, or enable WinUI real input", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 next operator action: collect EnvironmentSmokeMatrixEvidence and LineCaptureEvidence on the real operator machine", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 next validation command: .\\Test-WinUIOperatorEvidence.ps1 without -AllowBlocked must report Ready=True", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 next evidence archive: copy the strict Ready=True status bundle before any field acceptance review", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Gate 2 next boundary: next-action guidance does not enable WinUI real input, field acceptance, or production cutover", failures, ref checks);
        ExpectContains("Gate2StrictValidationTextBlock", Gate2StrictValidationTextBlock, "Blocked until real Environment Smoke Matrix and WinForms LINE Capture evidence are ready", failures, ref checks);
        // A minimum of two items with two required phrases, which may sit in one item or in two.
        ExpectMinimumItemCount("OperatorMachineEvidenceItemsControl", OperatorMachineEvidenceItemsControl, 2, failures, ref checks);
        ExpectItemContains("OperatorMachineEvidenceItemsControl", OperatorMachineEvidenceItemsControl, "Environment smoke matrix", failures, ref checks);
        ExpectItemContains("OperatorMachineEvidenceItemsControl", OperatorMachineEvidenceItemsControl, "WinForms LINE capture bundle", failures, ref checks);
        // These lists have a larger minimum than their content checks. Pending needs six items but
        // names only one phrase, and completed needs four and names only one.
        ExpectMinimumItemCount("PendingEvidenceItemsControl", PendingEvidenceItemsControl, 6, failures, ref checks);
        ExpectMinimumItemCount("CompletedEvidenceItemsControl", CompletedEvidenceItemsControl, 4, failures, ref checks);
        ExpectItemContains("PendingEvidenceItemsControl", PendingEvidenceItemsControl, "Operator handoff sign-off", failures, ref checks);
        ExpectItemContains("CompletedEvidenceItemsControl", CompletedEvidenceItemsControl, "Release readiness review gate", failures, ref checks);

        // Success means an empty failure list. On failure the messages are joined with " | ", so
        // "A has too few items." and "B does not contain: x" become "A has too few items. | B does
        // not contain: x". On success the message argument is null.
        return new WinUISmokeSurfaceResult(failures.Count == 0, checks, failures.Count == 0 ? null : string.Join(" | ", failures), expectedSmokeChecks);
    }

    /// <summary>
    /// Copies each state member into one control and runs no checks of its own. The smoke check
    /// relies on these exact pairings, so moving a value to a different control makes its checks
    /// fail.
    /// </summary>
    private void ApplyState(DashboardPageState state)
    {
        StatusTitleTextBlock.Text = state.StatusTitle;
        // Picks one of two fixed messages from a single flag. No smoke check reads this info bar,
        // so RunSmokeSurfaceCheck never verifies its text.
        DashboardStatusInfoBar.Message = state.IsSafeForBetaReview
            ? "Safe for beta review. Production actions remain disabled."
            : "Migration status needs review before beta use.";
        CurrentPhaseTextBlock.Text = state.CurrentPhase;
        ProgressSummaryTextBlock.Text = state.PlanningProgressSummary;
        MainlineReadinessStatusTextBlock.Text = state.MainlineReadinessSummary;
        FormalCutoverReadinessTextBlock.Text = state.FormalCutoverReadinessSummary;
        // Item lists are bound through ItemsSource. The Items collection that the smoke check
        // scans reflects the items of this source.
        FormalCutoverBlockersItemsControl.ItemsSource = state.FormalCutoverBlockerItems;
        FinalAuditSummaryTextBlock.Text = state.FinalAuditSummary;
        FinalAuditItemsControl.ItemsSource = state.FinalAuditStatusItems;
        SafetySummaryTextBlock.Text = state.SafetySummary;
        OperatorMachineEvidenceSummaryTextBlock.Text = state.OperatorMachineEvidenceSummary;
        OperatorMachineEvidenceItemsControl.ItemsSource = state.OperatorMachineEvidenceStatusItems;
        Gate2StrictValidationTextBlock.Text = state.Gate2StrictValidationSummary;
        PendingEvidenceItemsControl.ItemsSource = state.PendingEvidenceItems;
        CompletedEvidenceItemsControl.ItemsSource = state.CompletedEvidenceAreas;
        // Each assignment here targets a separate control, so reordering them has no effect on
        // what the smoke check reads.
        NextActionTextBlock.Text = state.NextAction;
    }

    /// <summary>
    /// Linear search that stops at the first item whose string form contains the phrase, using
    /// ordinal comparison that ignores case. It returns false for an empty list.
    /// </summary>
    private static bool ItemsContain(ItemsControl itemsControl, string expected)
    {
        foreach (var item in itemsControl.Items)
        {
            // A null item is treated as empty text rather than throwing, so it never matches a
            // non-empty phrase.
            var text = item?.ToString() ?? string.Empty;
            // IndexOf returns -1 when the phrase is absent, so >= 0 means it appears at any
            // position, including the start. For example, "Gate 7 rollback readiness" matches an
            // item reading "Pending: gate 7 rollback readiness review".
            if (text.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike the substring helpers, the failure message leaves out the expected text, so a miss
    /// here reports only the control name.
    /// </summary>
    private static void ExpectExact(string name, TextBlock textBlock, string expected, List<string> failures, ref int checks)
    {
        // Counted before comparing, so passes and failures add equally to the total.
        checks++;
        // Ordinal string.Equals with case kept: "WinUI 3 Beta migration is review-only" would fail
        // against the lowercase "beta" expected by the caller.
        if (!string.Equals(textBlock.Text, expected, StringComparison.Ordinal))
        {
            failures.Add(name + " does not match the expected status.");
        }
    }

    /// <summary>
    /// Case-insensitive substring test. For example, "Real input: Disabled" passes against "...;
    /// real input: disabled; ..." but fails against "Real input disabled" because the colon is
    /// missing.
    /// </summary>
    private static void ExpectContains(string name, TextBlock textBlock, string expected, List<string> failures, ref int checks)
    {
        checks++;
        if (textBlock.Text.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0)
        {
            // The message repeats the full expected text, so for the long summary lines the joined
            // result string can grow large.
            failures.Add(name + " does not contain: " + expected);
        }
    }

    /// <summary>
    /// For text that may carry one of several tokens. The loop tries them in array order.
    /// </summary>
    private static void ExpectAnyContains(string name, TextBlock textBlock, string[] expectedValues, List<string> failures, ref int checks)
    {
        // Counted once no matter how many alternatives are given. The first match returns early
        // and records nothing.
        checks++;
        foreach (var expected in expectedValues)
        {
            if (textBlock.Text.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }
        }

        // Reached only when no alternative matched. The message lists every alternative, separated
        // by commas.
        failures.Add(name + " does not contain any expected value: " + string.Join(", ", expectedValues));
    }

    /// <summary>
    /// Only the count is checked, through the Items collection, and the message states neither the
    /// required nor the actual number.
    /// </summary>
    private static void ExpectMinimumItemCount(string name, ItemsControl itemsControl, int minimumCount, List<string> failures, ref int checks)
    {
        checks++;
        // Strictly less than, so a list with exactly the minimum passes: with a minimum of 7,
        // seven items pass and six fail.
        if (itemsControl.Items.Count < minimumCount)
        {
            failures.Add(name + " has too few items.");
        }
    }

    /// <summary>
    /// Delegates the search to ItemsContain and only adds the counter and message, using the same
    /// message form as ExpectContains.
    /// </summary>
    private static void ExpectItemContains(string name, ItemsControl itemsControl, string expected, List<string> failures, ref int checks)
    {
        checks++;
        if (!ItemsContain(itemsControl, expected))
        {
            failures.Add(name + " does not contain: " + expected);
        }
    }
}
