/*
 * Builds an operator-facing status snapshot for two evidence folders: one with environment smoke
 * matrix evidence and one with a WinForms LINE capture bundle. BuildStatus resolves each folder
 * path, using the caller's path or the file service's default. It asks the matching file service
 * to load that folder and turns the outcome into a status item with loaded and ready flags, an id,
 * a stop reason, a message and a detail string. Four common I/O exception kinds become a
 * not-loaded item instead of escaping. The overall message is the ready text only when both items
 * are ready; otherwise it names the folders still blocking.
 */
using System.Globalization;
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Line;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationOperatorMachineEvidenceStatusService : IWinUiMigrationOperatorMachineEvidenceStatusService
{
    /// <summary>
    /// Both file services are used only through GetDefaultEvidenceDirectory and Load, so this class
    /// reads evidence but never writes it.
    /// </summary>
    private readonly IEnvironmentSmokeMatrixEvidenceFileService environmentEvidenceFileService;
    private readonly ILineFriendCaptureEvidenceFileService lineCaptureEvidenceFileService;

    /// <summary>
    /// Chains to the injecting constructor with the concrete file services, for callers that do not
    /// supply their own.
    /// </summary>
    public WinUiMigrationOperatorMachineEvidenceStatusService()
        : this(new EnvironmentSmokeMatrixEvidenceFileService(), new LineFriendCaptureEvidenceFileService())
    {
    }

    public WinUiMigrationOperatorMachineEvidenceStatusService(
        IEnvironmentSmokeMatrixEvidenceFileService environmentEvidenceFileService,
        ILineFriendCaptureEvidenceFileService lineCaptureEvidenceFileService)
    {
        // Fails at construction rather than on the first BuildStatus call, when a missing service
        // would surface as a NullReferenceException.
        this.environmentEvidenceFileService = environmentEvidenceFileService ??
            throw new ArgumentNullException(nameof(environmentEvidenceFileService));
        this.lineCaptureEvidenceFileService = lineCaptureEvidenceFileService ??
            throw new ArgumentNullException(nameof(lineCaptureEvidenceFileService));
    }

    /// <summary>
    /// A null, empty or whitespace argument means "use that service's default folder". The two
    /// items are built independently, environment first, and neither result affects the other.
    /// </summary>
    public WinUiMigrationOperatorMachineEvidenceStatus BuildStatus(
        string? environmentEvidenceDirectoryPath = null,
        string? lineCaptureEvidenceDirectoryPath = null)
    {
        var environmentMatrix = BuildEnvironmentSmokeMatrixItem(environmentEvidenceDirectoryPath);
        var lineCaptureBundle = BuildLineCaptureBundleItem(lineCaptureEvidenceDirectoryPath);
        // Both items must be Ready. For example, environment ready and LINE not ready skips the
        // ready text, and BuildBlockedMessage returns the LINE-only wording.
        var message = environmentMatrix.Ready && lineCaptureBundle.Ready
            ? "Operator-machine evidence folders are ready for field acceptance review; WinUI real input remains disabled."
            : BuildBlockedMessage(environmentMatrix, lineCaptureBundle);

        return new WinUiMigrationOperatorMachineEvidenceStatus(environmentMatrix, lineCaptureBundle, message);
    }

    /// <summary>
    /// ResolveDirectory runs outside the try, so an invalid path that makes Path.GetFullPath throw
    /// propagates out of BuildStatus instead of becoming a not-loaded item.
    /// </summary>
    private WinUiMigrationOperatorMachineEvidenceStatusItem BuildEnvironmentSmokeMatrixItem(string? directoryPath)
    {
        var resolvedPath = ResolveDirectory(directoryPath, environmentEvidenceFileService.GetDefaultEvidenceDirectory());

        try
        {
            // Load is the only call guarded by the filtered catch below; exceptions of other types
            // propagate to the caller.
            var result = environmentEvidenceFileService.Load(resolvedPath);
            // Ready needs both a successful load and evidence whose IsReady is true; "== true"
            // makes null evidence count as not ready. For each text field the result's value wins
            // over the evidence's. For example, an empty result id and evidence id "E1" give "E1".
            var evidence = result.Evidence;
            return new WinUiMigrationOperatorMachineEvidenceStatusItem(
                "environment-smoke-matrix",
                "Environment smoke matrix",
                resolvedPath,
                result.IsSuccess,
                ready: result.IsSuccess && evidence?.IsReady == true,
                FirstNonEmpty(result.EvidenceId, evidence?.EvidenceId),
                FirstNonEmpty(result.StopReason, evidence?.StopReason),
                FirstNonEmpty(result.Message, evidence?.Message),
                BuildEnvironmentDetail(result, evidence));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Reached only for IOException, UnauthorizedAccessException, ArgumentException
            // (including its subclasses) and NotSupportedException; the exception message becomes
            // the item's message.
            return BuildExceptionItem(
                "environment-smoke-matrix",
                "Environment smoke matrix",
                resolvedPath,
                "environment-smoke-matrix-evidence-status-load-failed",
                ex.Message);
        }
    }

    /// <summary>
    /// Same shape as the environment item, but readiness comes from the bundle's capture parity
    /// gate evidence rather than from a top-level evidence object.
    /// </summary>
    private WinUiMigrationOperatorMachineEvidenceStatusItem BuildLineCaptureBundleItem(string? directoryPath)
    {
        var resolvedPath = ResolveDirectory(directoryPath, lineCaptureEvidenceFileService.GetDefaultEvidenceDirectory());

        try
        {
            var result = lineCaptureEvidenceFileService.Load(resolvedPath);
            // A successful load with no parity gate evidence still yields loaded=true, ready=false
            // and the "no parity gate" detail text.
            var evidence = result.CaptureParityGateEvidence;
            return new WinUiMigrationOperatorMachineEvidenceStatusItem(
                "line-capture-evidence-bundle",
                "WinForms LINE capture bundle",
                resolvedPath,
                result.IsSuccess,
                ready: result.IsSuccess && evidence?.IsReady == true,
                FirstNonEmpty(result.EvidenceId, evidence?.EvidenceId),
                FirstNonEmpty(result.StopReason, evidence?.StopReason),
                FirstNonEmpty(result.Message, evidence?.Message),
                BuildLineDetail(result, evidence));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return BuildExceptionItem(
                "line-capture-evidence-bundle",
                "WinForms LINE capture bundle",
                resolvedPath,
                "line-capture-evidence-status-load-failed",
                ex.Message);
        }
    }

    /// <summary>
    /// Builds the item for a folder that threw while loading: both flags false and an empty
    /// evidence id. The caller supplies a stop reason that is distinct for each folder kind.
    /// </summary>
    private static WinUiMigrationOperatorMachineEvidenceStatusItem BuildExceptionItem(
        string key,
        string label,
        string directoryPath,
        string stopReason,
        string message)
    {
        return new WinUiMigrationOperatorMachineEvidenceStatusItem(
            key,
            label,
            directoryPath,
            loaded: false,
            ready: false,
            evidenceId: string.Empty,
            stopReason,
            message,
            detail: "The evidence folder could not be read. Production writes, real input, and cutover commands remain disabled.");
    }

    private static string BuildBlockedMessage(
        WinUiMigrationOperatorMachineEvidenceStatusItem environmentItem,
        WinUiMigrationOperatorMachineEvidenceStatusItem lineItem)
    {
        // Readiness is the only input here, so a loaded-but-not-ready folder and an unreadable
        // folder produce the same wording.
        var environmentBlocked = !environmentItem.Ready;
        var lineBlocked = !lineItem.Ready;

        if (environmentBlocked && lineBlocked)
        {
            return "Operator-machine evidence folders still need real environment and WinForms LINE capture evidence.";
        }

        if (environmentBlocked)
        {
            return "Operator-machine evidence folders still need real environment smoke matrix evidence.";
        }

        if (lineBlocked)
        {
            return "Operator-machine evidence folders still need WinForms LINE capture evidence.";
        }

        return "Operator-machine evidence folders are blocked by unresolved evidence status.";
    }

    /// <summary>
    /// Produces "key=value" pairs joined by "; ", for example "required=8; passed=6; failed=1;
    /// skipped=0; missing=1; …". Counts use the invariant culture so digits do not depend on the
    /// machine's locale. Booleans use bool.ToString, which gives "True" or "False".
    /// </summary>
    private static string BuildEnvironmentDetail(
        EnvironmentSmokeMatrixEvidenceFileResult result,
        EnvironmentSmokeMatrixEvidence? evidence)
    {
        if (evidence is null)
        {
            return "No environment evidence was loaded; keep capture and input gates closed.";
        }

        // Each key list appears twice, once raw and once mapped through FormatCaseLabel, so
        // readers can match either the keys or the display labels.
        return string.Join("; ",
        [
            "required=" + evidence.RequiredCaseCount.ToString(CultureInfo.InvariantCulture),
            "passed=" + evidence.PassedRequiredCaseCount.ToString(CultureInfo.InvariantCulture),
            "failed=" + evidence.FailedRequiredCaseCount.ToString(CultureInfo.InvariantCulture),
            "skipped=" + evidence.SkippedRequiredCaseCount.ToString(CultureInfo.InvariantCulture),
            "missing=" + evidence.MissingRequiredCaseCount.ToString(CultureInfo.InvariantCulture),
            "missingKeys=" + FormatCaseKeys(evidence.MissingRequiredCaseKeys),
            "failedKeys=" + FormatCaseKeys(evidence.FailedRequiredCaseKeys),
            "skippedKeys=" + FormatCaseKeys(evidence.SkippedRequiredCaseKeys),
            "missingLabels=" + FormatCaseLabels(evidence.MissingRequiredCaseKeys),
            "failedLabels=" + FormatCaseLabels(evidence.FailedRequiredCaseKeys),
            "skippedLabels=" + FormatCaseLabels(evidence.SkippedRequiredCaseKeys),
            "captureInputGateClosed=" + evidence.CaptureInputGateMustRemainClosed.ToString(),
            "loadSuccess=" + result.IsSuccess.ToString(),
            "nextAction=" + FormatEnvironmentNextAction(evidence)
        ]);
    }

    /// <summary>
    /// Uses the same "; "-joined key=value format as the environment detail. Null evidence gives a
    /// fixed sentence instead of the pairs.
    /// </summary>
    private static string BuildLineDetail(
        LineFriendCaptureEvidenceFileResult result,
        LineFriendCaptureParityGateEvidence? evidence)
    {
        if (evidence is null)
        {
            return "No WinForms LINE capture parity gate was loaded; WinUI real input remains disabled.";
        }

        return string.Join("; ",
        [
            "friends=" + evidence.FriendListCount.ToString(CultureInfo.InvariantCulture),
            "scannedCategories=" + evidence.ScannedCategories.ToString(CultureInfo.InvariantCulture),
            "completedCategories=" + evidence.CompletedCategories.ToString(CultureInfo.InvariantCulture),
            "fullCapture=" + evidence.VerifiedFullCapture.ToString(),
            "winUiRealInputDisabled=" + evidence.WinUiRealInputMustRemainDisabled.ToString(),
            "loadSuccess=" + result.IsSuccess.ToString()
        ]);
    }

    /// <summary>
    /// A whitespace-only request counts as absent. A real request is trimmed before resolution,
    /// while the default is used untrimmed. GetFullPath resolves a relative path against the
    /// process's current directory; for example, " evidence " becomes "evidence" under that
    /// directory.
    /// </summary>
    private static string ResolveDirectory(string? requestedPath, string defaultPath)
    {
        var path = string.IsNullOrWhiteSpace(requestedPath)
            ? defaultPath
            : requestedPath.Trim();

        return Path.GetFullPath(path);
    }

    /// <summary>
    /// Null and empty lists both render as "none", so the detail never shows a blank value.
    /// </summary>
    private static string FormatCaseKeys(IReadOnlyList<string>? keys)
    {
        return keys is null || keys.Count == 0
            ? "none"
            : string.Join(",", keys);
    }

    private static string FormatCaseLabels(IReadOnlyList<string>? keys)
    {
        if (keys is null || keys.Count == 0)
        {
            return "none";
        }

        // Label order follows key order; duplicate keys give duplicate labels.
        return string.Join(",", keys.Select(FormatCaseLabel));
    }

    /// <summary>
    /// Keys are matched exactly, including case. Any unlisted key is returned unchanged; for
    /// example, "dpi-175" stays "dpi-175".
    /// </summary>
    private static string FormatCaseLabel(string key)
    {
        return key switch
        {
            "dpi-100" => "DPI 100%",
            "dpi-125" => "DPI 125%",
            "dpi-150" => "DPI 150%",
            "single-monitor" => "Single monitor",
            "multi-monitor" => "Multi monitor",
            "standard-user" => "Standard user",
            "administrator" => "Administrator",
            "winui-route-smoke" => "WinUI route smoke",
            _ => key
        };
    }

    /// <summary>
    /// Returns "none" only when the evidence itself reports ready; it does not look at the load
    /// result.
    /// </summary>
    private static string FormatEnvironmentNextAction(EnvironmentSmokeMatrixEvidence evidence)
    {
        return evidence.IsReady
            ? "none"
            : "Use Screen Settings > Detect Machine, then Save Environment Evidence, on each real operator-machine DPI, monitor, and permission condition. Do not manually mark unobserved conditions as passed.";
    }

    /// <summary>
    /// Returns the first value that is not null or whitespace, as given and without trimming. If
    /// every value is null or whitespace it returns an empty string, so callers always get a
    /// non-null string.
    /// </summary>
    private static string FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return string.Empty;
    }
}
