/*
 * Combines seven upstream migration reports and a caller-supplied flag into one master gate
 * result. The seven reports are the evidence manifest, gap report, cutover safety review, manual
 * approval review, switch plan, field acceptance package and field evidence import audit. Evaluate
 * reduces each report to a readiness or safety boolean, then passes the same booleans to
 * ResolveStopReason, which picks the first failing check, and to BuildMissingMasterGateKeys, which
 * lists every failing check. An empty stop reason is the only way the gate opens. The booleans,
 * stop reason and missing keys are also rendered into checklist lines and hashed by
 * CreateEvidenceId into a deterministic ID. The class holds no state, so each call depends only on
 * its request.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationCutoverMasterGateService : IWinUiMigrationCutoverMasterGateService
{
    /// <summary>
    /// CreateEvidenceId appends 16 hex characters to this 27-character prefix, so every master gate
    /// evidence ID is 43 characters long.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-cutover-master-gate-";

    /// <summary>
    /// Only the request itself must be non-null. Any of its seven reports may be null; the
    /// readiness flags below then evaluate to false, and ResolveStopReason reports that report as
    /// missing.
    /// </summary>
    public WinUiMigrationCutoverMasterGate Evaluate(
        WinUiMigrationCutoverMasterGateRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var manifest = request.Manifest;
        var gapReport = request.GapReport;
        var cutoverSafetyReview = request.CutoverSafetyReview;
        var manualApprovalReview = request.ManualApprovalReview;
        var switchPlan = request.SwitchPlan;
        var fieldAcceptancePackage = request.FieldAcceptancePackage;
        var fieldEvidenceCollectionPlanImportAudit = request.FieldEvidenceCollectionPlanImportAudit;

        // The "== true" comparison turns a null report into false rather than null, so a missing
        // report never counts as ready.
        var manifestReady = manifest?.CanEnterFieldAcceptance == true;
        // Requires both the report's own flag and a zero open-gap count. A report that claims it
        // can enter field acceptance but still lists one open gap fails here.
        var gapReportClear =
            gapReport?.CanEnterFieldAcceptance == true &&
            gapReport.OpenGapCount == 0;
        var cutoverSafetyReviewReady =
            cutoverSafetyReview?.CanRequestProductionCutoverReview == true;
        var manualApprovalReviewReady =
            manualApprovalReview?.CanRequestManualCutoverApprovalReview == true;
        var switchDesignReviewReady =
            switchPlan?.CanRequestProductionCutoverSwitchDesignReview == true;
        // All three conditions must hold. Because && short-circuits, the package members after the
        // null-conditional are read only when the package is present.
        var fieldAcceptancePackageReady =
            fieldAcceptancePackage?.IsSuccess == true &&
            fieldAcceptancePackage.PackageReady &&
            fieldAcceptancePackage.CanEnterFieldAcceptance;
        var fieldEvidenceImportAuditReady =
            fieldEvidenceCollectionPlanImportAudit?.IsSuccess == true &&
            fieldEvidenceCollectionPlanImportAudit.ImportSucceeded &&
            fieldEvidenceCollectionPlanImportAudit.CanEnterFieldAcceptance;
        // The manifest must explicitly report writes disabled. A null package falls back to true
        // so it adds no second failure, since a missing package already gets its own stop reason.
        var productionWritesDisabled =
            manifest?.WinUiProductionWritesRemainDisabled == true &&
            (fieldAcceptancePackage?.ProductionWritesDisabled ?? true);
        // Follows the same pattern as productionWritesDisabled: the manifest must confirm, and a
        // null package does not count against it.
        var realInputDisabled =
            manifest?.WinUiRealInputRemainsDisabled == true &&
            (fieldAcceptancePackage?.RealInputDisabled ?? true);
        // True if any single source says the command can execute, including the caller's own flag.
        // Null reports count as not enabled, because both "== true" and "?? false" yield false for
        // them.
        var productionCutoverCommandReportedEnabled =
            request.WinUiProductionCutoverCommandReportedEnabled ||
            cutoverSafetyReview?.WinUiProductionCutoverCommandCanExecute == true ||
            manualApprovalReview?.WinUiProductionCutoverCommandCanExecute == true ||
            switchPlan?.WinUiProductionCutoverCommandCanExecute == true ||
            (fieldAcceptancePackage?.ProductionCutoverCommandCanExecute ?? false);
        // The switch plan must confirm that a future guarded implementation is required. A null
        // package defaults to true here, so only an explicit false from the package can veto.
        var futureGuardedImplementationRequired =
            switchPlan?.RequiresFutureGuardedProductionCutoverImplementation == true &&
            (fieldAcceptancePackage?.FutureGuardedProductionCutoverImplementationRequired ?? true);
        // Takes the gap report's count first, then the package's, and falls back to 0 only when
        // both are null. For example, a null gap report with a package reporting 2 open gaps
        // yields 2.
        var openGapCount =
            gapReport?.OpenGapCount ??
            fieldAcceptancePackage?.OpenGapCount ??
            0;

        // Lists every unmet condition, whereas the stop reason below names only the first. Every
        // null report also forces its readiness flag to false, so this list is empty exactly when
        // the stop reason is empty.
        var missingMasterGateKeys = BuildMissingMasterGateKeys(
            manifestReady,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            fieldAcceptancePackageReady,
            fieldEvidenceImportAuditReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandReportedEnabled,
            futureGuardedImplementationRequired);

        // Receives the raw reports as well as the derived flags, because null reports are checked
        // first and each gets its own "missing" reason. The safety flags come next, then the
        // readiness flags.
        var stopReason = ResolveStopReason(
            manifest,
            gapReport,
            cutoverSafetyReview,
            manualApprovalReview,
            switchPlan,
            fieldAcceptancePackage,
            fieldEvidenceCollectionPlanImportAudit,
            productionCutoverCommandReportedEnabled,
            productionWritesDisabled,
            realInputDisabled,
            manifestReady,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            fieldAcceptancePackageReady,
            fieldEvidenceImportAuditReady,
            futureGuardedImplementationRequired);

        // The gate opens only when ResolveStopReason returns an empty string. That happens only
        // after every check passes, including the requirement that a future guarded implementation
        // is still needed.
        var canRequestGuardedImplementationReview = string.IsNullOrWhiteSpace(stopReason);

        var checklistLines = BuildChecklistLines(
            canRequestGuardedImplementationReview,
            manifestReady,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            fieldAcceptancePackageReady,
            fieldEvidenceImportAuditReady,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandReportedEnabled,
            futureGuardedImplementationRequired,
            missingMasterGateKeys,
            stopReason);

        // Hashes the outcome, every upstream evidence ID (empty for null reports), the derived
        // flags, the open-gap count and the comma-joined missing keys. Identical inputs reproduce
        // the same ID, and a change in any of them produces a different one. The command-enabled
        // flag is not passed directly; it is reflected only through the stop reason and missing
        // keys.
        var evidenceId = CreateEvidenceId(
            canRequestGuardedImplementationReview,
            stopReason,
            manifest?.EvidenceId ?? string.Empty,
            gapReport?.EvidenceId ?? string.Empty,
            cutoverSafetyReview?.EvidenceId ?? string.Empty,
            manualApprovalReview?.EvidenceId ?? string.Empty,
            switchPlan?.EvidenceId ?? string.Empty,
            fieldAcceptancePackage?.EvidenceId ?? string.Empty,
            fieldEvidenceCollectionPlanImportAudit?.EvidenceId ?? string.Empty,
            manifestReady,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            fieldAcceptancePackageReady,
            fieldEvidenceImportAuditReady,
            productionWritesDisabled,
            realInputDisabled,
            futureGuardedImplementationRequired,
            openGapCount,
            string.Join(",", missingMasterGateKeys));

        // The blocked message embeds the stop reason verbatim and adds a trailing period.
        var message = canRequestGuardedImplementationReview
            ? "WinUI 3 master gate is ready for guarded production cutover implementation review. Production cutover remains disabled until that future implementation is approved."
            : "WinUI 3 master gate is blocked: " + stopReason + ".";

        // The two command flags are fixed to false and true whatever the inputs. This gate
        // therefore never reports the cutover command as executable, even when it opens.
        return new WinUiMigrationCutoverMasterGate(
            canRequestGuardedImplementationReview,
            manifestReady,
            gapReportClear,
            cutoverSafetyReviewReady,
            manualApprovalReviewReady,
            switchDesignReviewReady,
            fieldAcceptancePackageReady,
            fieldEvidenceImportAuditReady,
            productionWritesDisabled,
            realInputDisabled,
            winUiProductionCutoverCommandCanExecute: false,
            winUiProductionCutoverCommandMustRemainDisabled: true,
            futureGuardedProductionCutoverImplementationRequired: futureGuardedImplementationRequired,
            openGapCount,
            manifest?.EvidenceId ?? string.Empty,
            gapReport?.EvidenceId ?? string.Empty,
            cutoverSafetyReview?.EvidenceId ?? string.Empty,
            manualApprovalReview?.EvidenceId ?? string.Empty,
            switchPlan?.EvidenceId ?? string.Empty,
            fieldAcceptancePackage?.EvidenceId ?? string.Empty,
            fieldEvidenceCollectionPlanImportAudit?.EvidenceId ?? string.Empty,
            missingMasterGateKeys,
            checklistLines,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Returns the first failing check in a fixed priority: missing reports in input order, then
    /// the command reported enabled, then production writes or real input not disabled, then each
    /// readiness flag, and finally the future-implementation requirement. An empty string means all
    /// checks passed. For example, a request with every report present and the caller flag set
    /// returns the command-enabled reason even if a readiness flag also fails.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationEvidenceGapReport gapReport,
        WinUiMigrationCutoverSafetyReview cutoverSafetyReview,
        WinUiMigrationManualApprovalReview manualApprovalReview,
        WinUiMigrationProductionCutoverSwitchPlan switchPlan,
        WinUiMigrationFieldAcceptancePackageResult fieldAcceptancePackage,
        WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult fieldEvidenceCollectionPlanImportAudit,
        bool productionCutoverCommandReportedEnabled,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool manifestReady,
        bool gapReportClear,
        bool cutoverSafetyReviewReady,
        bool manualApprovalReviewReady,
        bool switchDesignReviewReady,
        bool fieldAcceptancePackageReady,
        bool fieldEvidenceImportAuditReady,
        bool futureGuardedImplementationRequired)
    {
        // Null checks run first so the later checks can assume each report exists. Otherwise a
        // null report would surface only as a less specific blocked reason.
        if (manifest == null)
        {
            return "winui3-cutover-master-gate-manifest-missing";
        }

        if (gapReport == null)
        {
            return "winui3-cutover-master-gate-gap-report-missing";
        }

        if (cutoverSafetyReview == null)
        {
            return "winui3-cutover-master-gate-safety-review-missing";
        }

        if (manualApprovalReview == null)
        {
            return "winui3-cutover-master-gate-manual-approval-missing";
        }

        if (switchPlan == null)
        {
            return "winui3-cutover-master-gate-switch-plan-missing";
        }

        if (fieldAcceptancePackage == null)
        {
            return "winui3-cutover-master-gate-field-acceptance-package-missing";
        }

        if (fieldEvidenceCollectionPlanImportAudit == null)
        {
            return "winui3-cutover-master-gate-import-audit-missing";
        }

        // Safety checks precede readiness checks, so an enabled command, enabled writes or enabled
        // input is reported even when a report is also not ready.
        if (productionCutoverCommandReportedEnabled)
        {
            return "winui3-cutover-master-gate-command-enabled";
        }

        if (!productionWritesDisabled)
        {
            return "winui3-cutover-master-gate-production-writes-enabled";
        }

        if (!realInputDisabled)
        {
            return "winui3-cutover-master-gate-real-input-enabled";
        }

        if (!manifestReady)
        {
            return "winui3-cutover-master-gate-manifest-blocked";
        }

        if (!gapReportClear)
        {
            return "winui3-cutover-master-gate-gap-report-open";
        }

        if (!cutoverSafetyReviewReady)
        {
            return "winui3-cutover-master-gate-safety-review-blocked";
        }

        if (!manualApprovalReviewReady)
        {
            return "winui3-cutover-master-gate-manual-approval-blocked";
        }

        if (!switchDesignReviewReady)
        {
            return "winui3-cutover-master-gate-switch-design-blocked";
        }

        if (!fieldAcceptancePackageReady)
        {
            return "winui3-cutover-master-gate-field-acceptance-package-blocked";
        }

        if (!fieldEvidenceImportAuditReady)
        {
            return "winui3-cutover-master-gate-import-audit-blocked";
        }

        // This check is inverted compared with the others: the gate stays blocked when the switch
        // plan or package says a future guarded implementation is not required.
        return futureGuardedImplementationRequired
            ? string.Empty
            : "winui3-cutover-master-gate-future-implementation-not-required";
    }

    /// <summary>
    /// Builds keys in a fixed order that differs from ResolveStopReason's priority. Each key names
    /// a condition that should hold and is added only when that condition is false.
    /// </summary>
    private static IReadOnlyList<string> BuildMissingMasterGateKeys(
        bool manifestReady,
        bool gapReportClear,
        bool cutoverSafetyReviewReady,
        bool manualApprovalReviewReady,
        bool switchDesignReviewReady,
        bool fieldAcceptancePackageReady,
        bool fieldEvidenceImportAuditReady,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandReportedEnabled,
        bool futureGuardedImplementationRequired)
    {
        var keys = new List<string>();

        AddIfMissing(keys, manifestReady, "manifest-ready");
        AddIfMissing(keys, gapReportClear, "gap-report-clear");
        AddIfMissing(keys, cutoverSafetyReviewReady, "cutover-safety-review-ready");
        AddIfMissing(keys, manualApprovalReviewReady, "manual-approval-review-ready");
        AddIfMissing(keys, switchDesignReviewReady, "switch-design-review-ready");
        AddIfMissing(keys, fieldAcceptancePackageReady, "field-acceptance-package-ready");
        AddIfMissing(keys, fieldEvidenceImportAuditReady, "field-evidence-import-audit-ready");
        AddIfMissing(keys, productionWritesDisabled, "production-writes-disabled");
        AddIfMissing(keys, realInputDisabled, "real-input-disabled");
        // Negated because the flag measures the unwanted state, so the key is added when the
        // command is reported enabled.
        AddIfMissing(keys, !productionCutoverCommandReportedEnabled, "production-cutover-command-disabled");
        AddIfMissing(
            keys,
            futureGuardedImplementationRequired,
            "future-guarded-production-cutover-implementation-required");

        return keys;
    }

    /// <summary>
    /// Adds the key only when its condition is unmet. Duplicates cannot arise, because each key is
    /// passed exactly once.
    /// </summary>
    private static void AddIfMissing(
        ICollection<string> keys,
        bool satisfied,
        string key)
    {
        if (!satisfied)
        {
            keys.Add(key);
        }
    }

    /// <summary>
    /// Produces 16 lines in a fixed order. The first line mirrors the gate outcome, and the two
    /// fixed command lines match the constant command values placed in the result.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        bool canRequestGuardedImplementationReview,
        bool manifestReady,
        bool gapReportClear,
        bool cutoverSafetyReviewReady,
        bool manualApprovalReviewReady,
        bool switchDesignReviewReady,
        bool fieldAcceptancePackageReady,
        bool fieldEvidenceImportAuditReady,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandReportedEnabled,
        bool futureGuardedImplementationRequired,
        IReadOnlyList<string> missingMasterGateKeys,
        string stopReason)
    {
        return new[]
        {
            "Master gate: " + (canRequestGuardedImplementationReview ? "Ready" : "Blocked"),
            "Manifest ready: " + FormatBoolean(manifestReady),
            "Gap report clear: " + FormatBoolean(gapReportClear),
            "Cutover safety review ready: " + FormatBoolean(cutoverSafetyReviewReady),
            "Manual approval review ready: " + FormatBoolean(manualApprovalReviewReady),
            "Switch design review ready: " + FormatBoolean(switchDesignReviewReady),
            "Field acceptance package ready: " + FormatBoolean(fieldAcceptancePackageReady),
            "Field evidence import audit ready: " + FormatBoolean(fieldEvidenceImportAuditReady),
            "Production writes disabled: " + FormatBoolean(productionWritesDisabled),
            "Real input disabled: " + FormatBoolean(realInputDisabled),
            "Production cutover command reported enabled: " +
                FormatBoolean(productionCutoverCommandReportedEnabled),
            "Production cutover command: Disabled",
            "Production cutover command must remain disabled: Yes",
            "Future guarded production cutover implementation required: " +
                FormatBoolean(futureGuardedImplementationRequired),
            "Missing master gate keys: " + FormatKeys(missingMasterGateKeys),
            "Master gate stop reason: " + FormatUnknown(stopReason)
        };
    }

    /// <summary>
    /// Formats each value with the invariant culture, so bools become "True"/"False" and integers
    /// plain digits on any machine, then joins them with "|". It hashes the UTF-8 bytes with
    /// SHA-256 and keeps the first 8 of 32 bytes. Argument position matters: swapping two arguments
    /// changes the ID.
    /// </summary>
    private static string CreateEvidenceId(params object[] values)
    {
        var payload = string.Join(
            "|",
            values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)));

        using var sha256 = SHA256.Create();
        var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(payload));
        // Capacity is presized to the prefix plus the 16 hex digits appended below.
        var builder = new StringBuilder(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);

        // Each byte becomes two lowercase hex digits, so a byte of 10 is written "0a" and eight
        // bytes give 16 digits.
        for (var i = 0; i < 8; i++)
        {
            builder.Append(hashBytes[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// An empty list shows "None"; otherwise the keys are joined with a comma and space.
    /// </summary>
    private static string FormatKeys(IReadOnlyList<string> values)
    {
        return values.Count == 0
            ? "None"
            : string.Join(", ", values);
    }

    /// <summary>
    /// A null, empty or whitespace stop reason shows "(none)", which happens exactly when the gate
    /// is ready.
    /// </summary>
    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? "(none)"
            : value;
    }
}
