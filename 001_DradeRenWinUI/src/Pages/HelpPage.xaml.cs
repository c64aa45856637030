/*
 * Backs the help page with a smoke check that confirms its text blocks still carry the required
 * wording. RunSmokeSurfaceCheck walks a fixed sequence of named text blocks. Each is passed either
 * to Assert, which demands an exact ordinal match, or to AssertContains, which looks for a
 * case-insensitive fragment. Both helpers share one failure list and one check counter passed by
 * reference, so every call adds one to the count whether it passes or fails. The result reports
 * success only when no failure messages were gathered, along with the total count and the joined
 * messages.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.Pages;

public sealed partial class HelpPage : Page
{
    /// <summary>
    /// The named TextBlock fields read by the smoke check are assigned by the generated
    /// InitializeComponent, so the check only works on a constructed page.
    /// </summary>
    public HelpPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs every text check in order, never stopping at the first failure, so one run reports all
    /// mismatches together.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        // Collects one message per failed check; its count alone decides the overall pass.
        var failures = new List<string>();
        // Counts attempted checks, not passed ones; it is passed by reference so each helper can
        // increment it.
        var checks = 0;

        // The title must equal the expected text exactly, while most other blocks only need to
        // contain a fragment, so their surrounding wording can change without failing.
        Assert("HelpTitleTextBlock", HelpTitleTextBlock, "Help", failures, ref checks);
        AssertContains("HelpSubtitleTextBlock", HelpSubtitleTextBlock, "WinUI 3 migration", failures, ref checks);
        // The same block can be checked several times; each fragment is a separate check with its
        // own failure message.
        AssertContains("BetaBoundaryTextBlock", BetaBoundaryTextBlock, "review-only", failures, ref checks);
        AssertContains("BetaBoundaryTextBlock", BetaBoundaryTextBlock, "AGT.exe", failures, ref checks);
        AssertContains("SafetyLocksTextBlock", SafetyLocksTextBlock, "Production writes: disabled", failures, ref checks);
        AssertContains("SafetyLocksTextBlock", SafetyLocksTextBlock, "real LINE input: disabled", failures, ref checks);
        AssertContains("RequiredEvidenceTextBlock", RequiredEvidenceTextBlock, "environment smoke matrix", failures, ref checks);
        AssertContains("RequiredEvidenceTextBlock", RequiredEvidenceTextBlock, "WinForms LINE capture evidence", failures, ref checks);
        AssertContains("RequiredEvidenceTextBlock", RequiredEvidenceTextBlock, "pilot comparison", failures, ref checks);
        AssertContains("RequiredEvidenceTextBlock", RequiredEvidenceTextBlock, "DREdit approval", failures, ref checks);
        AssertContains("OperatorHandoffTextBlock", OperatorHandoffTextBlock, "operator handoff", failures, ref checks);
        AssertContains("OperatorHandoffTextBlock", OperatorHandoffTextBlock, "release readiness review", failures, ref checks);
        AssertContains("OperatorEvidenceRunbookTextBlock", OperatorEvidenceRunbookTextBlock, "operator evidence runbook", failures, ref checks);
        AssertContains("OperatorEvidenceRunbookTextBlock", OperatorEvidenceRunbookTextBlock, "Environment Smoke Matrix", failures, ref checks);
        AssertContains("OperatorEvidenceValidatorTextBlock", OperatorEvidenceValidatorTextBlock, "Test-WinUIOperatorEvidence.ps1", failures, ref checks);
        AssertContains("OperatorEvidenceValidatorTextBlock", OperatorEvidenceValidatorTextBlock, "Ready=True", failures, ref checks);
        AssertContains("OperatorEvidenceValidatorTextBlock", OperatorEvidenceValidatorTextBlock, "field acceptance review", failures, ref checks);
        AssertContains("OperatorEvidenceValidatorTextBlock", OperatorEvidenceValidatorTextBlock, "real input", failures, ref checks);
        AssertContains("Gate2StrictEvidenceHelpTextBlock", Gate2StrictEvidenceHelpTextBlock, "Gate 2 strict evidence", failures, ref checks);
        // The doubled backslash in this regular literal stands for one backslash, so the block
        // must contain a dot, a backslash and then the script name.
        AssertContains("Gate2StrictEvidenceHelpTextBlock", Gate2StrictEvidenceHelpTextBlock, ".\\Test-WinUIOperatorEvidence.ps1", failures, ref checks);
        AssertContains("Gate2StrictEvidenceHelpTextBlock", Gate2StrictEvidenceHelpTextBlock, "Ready=True without -AllowBlocked", failures, ref checks);
        AssertContains("Gate2RequiredFoldersHelpTextBlock", Gate2RequiredFoldersHelpTextBlock, "EnvironmentSmokeMatrixEvidence", failures, ref checks);
        AssertContains("Gate2RequiredFoldersHelpTextBlock", Gate2RequiredFoldersHelpTextBlock, "LineCaptureEvidence", failures, ref checks);
        AssertContains("Gate2RequiredFoldersHelpTextBlock", Gate2RequiredFoldersHelpTextBlock, "Preparation packages and status bundles are review aids only", failures, ref checks);
        AssertContains("Gate2RequiredFoldersHelpTextBlock", Gate2RequiredFoldersHelpTextBlock, "not Ready=True evidence", failures, ref checks);
        AssertContains("Gate2SafetyLocksHelpTextBlock", Gate2SafetyLocksHelpTextBlock, "Production writes: disabled", failures, ref checks);
        AssertContains("Gate2SafetyLocksHelpTextBlock", Gate2SafetyLocksHelpTextBlock, "real input: disabled", failures, ref checks);
        AssertContains("Gate2SafetyLocksHelpTextBlock", Gate2SafetyLocksHelpTextBlock, "production cutover: disabled", failures, ref checks);
        AssertContains("Gate2BlockedHelpTextBlock", Gate2BlockedHelpTextBlock, "Gate 2 remains blocked", failures, ref checks);
        AssertContains("Gate2BlockedHelpTextBlock", Gate2BlockedHelpTextBlock, "real operator-machine evidence", failures, ref checks);
        AssertContains("Gate2BlockedHelpTextBlock", Gate2BlockedHelpTextBlock, "strict validation", failures, ref checks);
        // Exact match here, so any wording change in this title fails the check even if the
        // meaning is kept.
        Assert("Gate3FieldReviewHelpTitle", Gate3FieldReviewHelpTitle, "Gate 3 field review evidence quick reference", failures, ref checks);
        AssertContains("Gate3FieldReviewChecklistHelpTextBlock", Gate3FieldReviewChecklistHelpTextBlock, "DREdit", failures, ref checks);
        AssertContains("Gate3FieldReviewChecklistHelpTextBlock", Gate3FieldReviewChecklistHelpTextBlock, "Robot Settings", failures, ref checks);
        AssertContains("Gate3FieldReviewChecklistHelpTextBlock", Gate3FieldReviewChecklistHelpTextBlock, "Screen Settings", failures, ref checks);
        AssertContains("Gate3FieldReviewChecklistHelpTextBlock", Gate3FieldReviewChecklistHelpTextBlock, "LINE Friends", failures, ref checks);
        AssertContains("Gate3FieldReviewChecklistHelpTextBlock", Gate3FieldReviewChecklistHelpTextBlock, "Run pilot readiness", failures, ref checks);
        AssertContains("Gate3FieldReviewChecklistHelpTextBlock", Gate3FieldReviewChecklistHelpTextBlock, "Run pilot comparison", failures, ref checks);
        AssertContains("Gate3FieldReviewChecklistHelpTextBlock", Gate3FieldReviewChecklistHelpTextBlock, "Core-backed services", failures, ref checks);
        AssertContains("Gate3FieldReviewRequirementHelpTextBlock", Gate3FieldReviewRequirementHelpTextBlock, "evidence ID", failures, ref checks);
        AssertContains("Gate3FieldReviewRequirementHelpTextBlock", Gate3FieldReviewRequirementHelpTextBlock, "review path", failures, ref checks);
        AssertContains("Gate3FieldReviewRequirementHelpTextBlock", Gate3FieldReviewRequirementHelpTextBlock, "stop reason", failures, ref checks);
        AssertContains("Gate3FieldReviewRequirementHelpTextBlock", Gate3FieldReviewRequirementHelpTextBlock, "rollback or correction path", failures, ref checks);
        AssertContains("Gate3FieldReviewBlockedHelpTextBlock", Gate3FieldReviewBlockedHelpTextBlock, "Gate 4 remains blocked", failures, ref checks);
        AssertContains("Gate3FieldReviewBlockedHelpTextBlock", Gate3FieldReviewBlockedHelpTextBlock, "does not satisfy Gate 2", failures, ref checks);
        AssertContains("Gate3FieldReviewBlockedHelpTextBlock", Gate3FieldReviewBlockedHelpTextBlock, "does not enable Start", failures, ref checks);
        // A fragment matches anywhere as a substring, so "Stop" is satisfied by any occurrence,
        // including inside a longer word.
        AssertContains("Gate3FieldReviewBlockedHelpTextBlock", Gate3FieldReviewBlockedHelpTextBlock, "Stop", failures, ref checks);
        AssertContains("Gate3FieldReviewBlockedHelpTextBlock", Gate3FieldReviewBlockedHelpTextBlock, "real input", failures, ref checks);
        AssertContains("Gate3FieldReviewBlockedHelpTextBlock", Gate3FieldReviewBlockedHelpTextBlock, "production writes", failures, ref checks);
        AssertContains("Gate3FieldReviewBlockedHelpTextBlock", Gate3FieldReviewBlockedHelpTextBlock, "production cutover", failures, ref checks);
        AssertContains("Gate3FieldReviewBlockedHelpTextBlock", Gate3FieldReviewBlockedHelpTextBlock, "guarded Win32 adapter", failures, ref checks);
        AssertContains("RollbackTextBlock", RollbackTextBlock, "WinForms baseline", failures, ref checks);
        AssertContains("RollbackTextBlock", RollbackTextBlock, "rollback runbook", failures, ref checks);
        // Verbatim strings keep the backslashes literal, and the match is exact, so a renamed or
        // moved path reference fails.
        Assert("MigrationPlanReferenceTextBlock", MigrationPlanReferenceTextBlock, @"docs\winui3-migration-plan.md", failures, ref checks);
        Assert("ParityChecklistReferenceTextBlock", ParityChecklistReferenceTextBlock, @"docs\winui3-parity-checklist.md", failures, ref checks);
        Assert("ComprehensivePlanReferenceTextBlock", ComprehensivePlanReferenceTextBlock, @"docs\winui3-comprehensive-plan.md", failures, ref checks);
        Assert("OperatorEvidenceRunbookReferenceTextBlock", OperatorEvidenceRunbookReferenceTextBlock, @"docs\winui3-operator-evidence-runbook.md", failures, ref checks);
        Assert("OperatorEvidenceValidatorReferenceTextBlock", OperatorEvidenceValidatorReferenceTextBlock, "Test-WinUIOperatorEvidence.ps1", failures, ref checks);

        // With 58 calls above, a clean run yields (true, 58, null). If two checks fail, it yields
        // (false, 58, "first message; second message") in call order.
        return new WinUISmokeSurfaceResult(failures.Count == 0, checks, failures.Count == 0 ? null : string.Join("; ", failures));
    }

    /// <summary>
    /// Compares the whole Text with ordinal semantics, so case, whitespace and culture differences
    /// all count as mismatches.
    /// </summary>
    private static void Assert(
        string name,
        TextBlock textBlock,
        string expected,
        List<string> failures,
        ref int checks)
    {
        // Incremented before comparing, so the total reflects attempts regardless of outcome.
        checks++;
        if (!string.Equals(textBlock.Text, expected, StringComparison.Ordinal))
        {
            // The message names the block but omits the actual text, so finding what changed means
            // inspecting the page.
            failures.Add($"{name} does not match the expected text.");
        }
    }

    /// <summary>
    /// Passes when the fragment appears anywhere in the block's Text, ignoring case but otherwise
    /// comparing ordinally.
    /// </summary>
    private static void AssertContains(
        string name,
        TextBlock textBlock,
        string expectedFragment,
        List<string> failures,
        ref int checks)
    {
        // Counted before the search, matching Assert, so both helpers add exactly one per call.
        checks++;
        // IndexOf returns -1 when the fragment is absent, so any non-negative position is a pass.
        // For example, "real input" also matches "Real Input".
        if (textBlock.Text.IndexOf(expectedFragment, StringComparison.OrdinalIgnoreCase) < 0)
        {
            // Unlike Assert, the message includes the missing fragment, so a failed run shows
            // which phrase to restore.
            failures.Add($"{name} does not contain: {expectedFragment}");
        }
    }
}
