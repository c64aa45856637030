/*
 * Turns a LineDryRunRequest into an ordered list of plan steps, mirrors each step as a log entry,
 * and reports whether any step blocks a real run. BuildPlan parses the category list and then adds
 * steps in a fixed sequence. The sequence is: settings, categories, launch check, window lookup,
 * the three evidence checks, the per-category select and scan steps, the review list, and a final
 * stop. Steps that describe desktop work are always recorded as skipped, because the class only
 * reads the request. Category parsing is public and static, so callers can reuse the same
 * splitting, filtering and de-duplication rules.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Screen;

namespace DradeRen.Core.Line;

/// <summary>
/// Builds the read-only LINE scan plan.
/// This service never starts LINE, switches LINE, or sends input.
/// </summary>
public sealed class LineDryRunService : ILineDryRunService
{
    /// <summary>
    /// Stamped as the source on every log entry this class produces.
    /// </summary>
    private const string SourceName = "LineDryRun";
    /// <summary>
    /// Name given to a blank category entry. It is kept only when no specific category is selected.
    /// </summary>
    private const string AggregateCategoryName = "全部";
    /// <summary>
    /// These names serve both as step names and as the keys BuildLogEntry matches exactly, by
    /// ordinal comparison, to attach evidence ids, targets and bounds. A step added under a
    /// different literal name gets no evidence details.
    /// </summary>
    private const string FindLineWindowActionName = "Find LINE desktop window";
    private const string PrepareLineEvidenceActionName = "Prepare LINE screenshot evidence";
    private const string LoadFriendListEvidenceActionName = "Load saved LINE friend list";
    private const string LoadScanStatusEvidenceActionName = "Load LINE scan status evidence";

    /// <summary>
    /// Each step's Order comes from its position, so the order of the calls here is the order users
    /// see. With two categories the plan has 13 steps: seven setup and evidence steps, two per
    /// category, then review and stop. With no categories it has 10, using a single current-list
    /// scan step.
    /// </summary>
    public LineDryRunResult BuildPlan(LineDryRunRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        IReadOnlyList<string> selectedCategories = ParseSelectedCategories(request.CategoryList);
        List<LineDryRunStep> steps = new List<LineDryRunStep>();

        // The settings step is recorded as succeeded whatever SettingsStatus says. The status is
        // only echoed, and the file path is included only when one is known.
        AddStep(steps, "Load legacy settings", AutomationActionStatus.Succeeded, string.IsNullOrWhiteSpace(request.SettingsFilePath)
            ? $"Profile {request.ProfileName}, status {request.SettingsStatus}."
            : $"Profile {request.ProfileName}, status {request.SettingsStatus}, file {request.SettingsFilePath}.");

        // An empty category list, including one saved as "#NONE", is skipped rather than blocking,
        // because the plan then falls back to the list currently shown.
        if (selectedCategories.Count > 0)
        {
            AddStep(steps, "Resolve selected categories", AutomationActionStatus.Succeeded, FormatCategories(selectedCategories));
        }
        else
        {
            AddStep(steps, "Resolve selected categories", AutomationActionStatus.Skipped, "No saved category selection; real execution would use the currently visible LINE list.");
        }

        // Auto launch enabled with a blank app path is the one case in this method that produces
        // Blocked. With a path configured the step is Skipped because nothing is started.
        if (request.AutoLaunchEnabled)
        {
            AutomationActionStatus launchStatus = string.IsNullOrWhiteSpace(request.AppPath)
                ? AutomationActionStatus.Blocked
                : AutomationActionStatus.Skipped;
            string launchMessage = string.IsNullOrWhiteSpace(request.AppPath)
                ? "Auto launch is enabled, but no LINE app path is configured."
                : "Auto launch is configured for " + request.AppPath + "; dry-run does not start LINE.";
            AddStep(steps, "Check LINE launch settings", launchStatus, launchMessage);
        }
        else
        {
            AddStep(steps, "Check LINE launch settings", AutomationActionStatus.Skipped, "Auto launch is disabled; real execution requires LINE to already be available.");
        }

        // A non-null target marks the window as found, though nothing is activated.
        if (request.LineWindowTarget != null)
        {
            AddStep(
                steps,
                FindLineWindowActionName,
                AutomationActionStatus.Succeeded,
                "Read-only scan found " + FormatWindowTarget(request.LineWindowTarget) + ". No window was activated.");
        }
        else
        {
            // Without a target, the snapshot message set by WithLineWindowSnapshot is preferred
            // over the generic text.
            string lineWindowMessage = string.IsNullOrWhiteSpace(request.LineWindowStatus)
                ? "Dry-run stops before window activation and only records that this check is required."
                : request.LineWindowStatus;
            AddStep(steps, FindLineWindowActionName, AutomationActionStatus.Skipped, lineWindowMessage);
        }

        // These three steps are always added, whether or not evidence was supplied, so the
        // numbering of the later steps stays stable.
        AddLineEvidenceStep(steps, request.LineEvidence);
        AddFriendListEvidenceStep(steps, request.FriendListEvidence);
        AddScanStatusEvidenceStep(steps, request.ScanStatusEvidence);

        // Each category gets a select step and a scan step, numbered from 1 in list order, so the
        // second category appears as "Select category 2" and "Scan category 2".
        if (selectedCategories.Count > 0)
        {
            for (int index = 0; index < selectedCategories.Count; index++)
            {
                AddStep(steps, $"Select category {index + 1}", AutomationActionStatus.Skipped, "Would switch to \"" + selectedCategories[index] + "\" and wait for the list to settle.");
                AddStep(steps, $"Scan category {index + 1}", AutomationActionStatus.Skipped, "Would read visible names, scroll until the end is verified, and remove duplicate names.");
            }
        }
        else
        {
            AddStep(steps, "Scan current LINE list", AutomationActionStatus.Skipped, "Would read the current list, scroll until the end is verified, and remove duplicate names.");
        }

        // A positive RunTargetCount is reported as a cap. Zero, which is also what negative
        // settings were clamped to, means no count is configured.
        AddStep(
            steps,
            "Prepare review list",
            AutomationActionStatus.Skipped,
            request.RunTargetCount > 0
                ? $"Would cap the run at {request.RunTargetCount} target(s) after de-duplication."
                : "No run target count is configured; review should confirm the intended count before real execution.");
        AddStep(steps, "Stop before input", AutomationActionStatus.Succeeded, $"Dry-run only. Timing settings: launch {request.LaunchWaitSeconds}s, text settle {request.TextSendSettleMilliseconds}ms, next target {request.NextTargetSettleMilliseconds}ms.");

        // Log entries are built only after every step exists, so each entry carries its step's
        // final message.
        IReadOnlyList<ActionLogEntry> logEntries = BuildLogEntries(steps, request);
        // Skipped steps never count against success. No step here is marked Failed and only the
        // launch check can be Blocked, so a false result means auto launch is on without an app
        // path.
        bool hasBlockingStep = steps.Any(step => step.Status == AutomationActionStatus.Blocked || step.Status == AutomationActionStatus.Failed);
        string message = hasBlockingStep
            ? "LINE dry-run found a blocking setup issue."
            : "LINE dry-run plan is ready. No mouse or keyboard input was sent.";

        // Evidence objects are passed through unchanged so callers can read them from the result.
        return new LineDryRunResult(!hasBlockingStep, message, selectedCategories, steps, logEntries, request.LineEvidence, request.FriendListEvidence, request.ScanStatusEvidence);
    }

    /// <summary>
    /// Splits a saved category list into distinct, filtered names in first-seen order. For example,
    /// "Friends; family,FRIENDS| " splits into Friends, family, FRIENDS and a lone space. FRIENDS
    /// is a case-insensitive duplicate, and the space becomes the aggregate name. The aggregate is
    /// then dropped because specific categories exist, leaving Friends and family.
    /// </summary>
    public static IReadOnlyList<string> ParseSelectedCategories(string? source)
    {
        List<string> categories = new List<string>();
        string text = source ?? string.Empty;
        // The "#NONE" sentinel is matched in any case with surrounding whitespace ignored, and
        // yields an empty list.
        if (string.Equals(text.Trim(), "#NONE", StringComparison.OrdinalIgnoreCase))
        {
            return categories;
        }

        // Only an input that is blank as a whole returns empty here. A blank piece after
        // splitting, as in ", ,", becomes the aggregate name and survives when it is the only
        // entry.
        if (string.IsNullOrWhiteSpace(text))
        {
            return categories;
        }

        // Every line break form, as well as semicolons, pipes and commas, becomes the same
        // separator, so a category name cannot contain any of these characters.
        string normalized = text
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Replace(';', '\n')
            .Replace('|', '\n')
            .Replace(',', '\n');

        // RemoveEmptyEntries drops only zero-length pieces. Whitespace-only pieces remain and are
        // mapped to the aggregate name.
        string[] lines = normalized.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        for (int index = 0; index < lines.Length; index++)
        {
            string candidate = NormalizeCategory(lines[index]);
            if (!IsCandidateCategory(candidate))
            {
                continue;
            }

            // De-duplication compares normalised names ignoring case, and the first spelling seen
            // is the one kept.
            if (!ContainsCategory(categories, candidate))
            {
                categories.Add(candidate);
            }
        }

        // A second pass applies the aggregate rule, which needs the whole list to know whether any
        // specific category exists.
        return FilterSendCategories(categories);
    }

    /// <summary>
    /// Order is the current count plus one, so steps are numbered 1, 2, 3 in insertion order as
    /// long as every step is added through this helper.
    /// </summary>
    private static void AddStep(ICollection<LineDryRunStep> steps, string actionName, AutomationActionStatus status, string message)
    {
        steps.Add(new LineDryRunStep(steps.Count + 1, actionName, status, message));
    }

    /// <summary>
    /// Missing evidence gives a Skipped step. Supplied evidence gives Succeeded when its IsSuccess
    /// is set, and otherwise Skipped with its stop reason, so evidence never makes the plan fail.
    /// </summary>
    private static void AddLineEvidenceStep(ICollection<LineDryRunStep> steps, Screen.ScreenCaptureResult? evidence)
    {
        if (evidence == null)
        {
            AddStep(steps, PrepareLineEvidenceActionName, AutomationActionStatus.Skipped, "No screenshot evidence gate was prepared; real capture remains disabled.");
            return;
        }

        AddStep(
            steps,
            PrepareLineEvidenceActionName,
            evidence.IsSuccess ? AutomationActionStatus.Succeeded : AutomationActionStatus.Skipped,
            evidence.IsSuccess
                ? FormatLineEvidence(evidence)
                : FormatLineEvidenceSkip(evidence));
    }

    /// <summary>
    /// Applies the same Skipped or Succeeded rule as the screenshot step, for the saved friend
    /// list.
    /// </summary>
    private static void AddFriendListEvidenceStep(ICollection<LineDryRunStep> steps, LineFriendListEvidence? evidence)
    {
        if (evidence == null)
        {
            AddStep(steps, LoadFriendListEvidenceActionName, AutomationActionStatus.Skipped, "No saved friend list evidence was prepared.");
            return;
        }

        AddStep(
            steps,
            LoadFriendListEvidenceActionName,
            evidence.IsSuccess ? AutomationActionStatus.Succeeded : AutomationActionStatus.Skipped,
            evidence.IsSuccess
                ? FormatFriendListEvidence(evidence)
                : FormatFriendListEvidenceSkip(evidence));
    }

    /// <summary>
    /// Applies the same Skipped or Succeeded rule again, for the scan status evidence.
    /// </summary>
    private static void AddScanStatusEvidenceStep(ICollection<LineDryRunStep> steps, LineFriendScanStatusEvidence? evidence)
    {
        if (evidence == null)
        {
            AddStep(steps, LoadScanStatusEvidenceActionName, AutomationActionStatus.Skipped, "No LINE scan status evidence was prepared.");
            return;
        }

        AddStep(
            steps,
            LoadScanStatusEvidenceActionName,
            evidence.IsSuccess ? AutomationActionStatus.Succeeded : AutomationActionStatus.Skipped,
            evidence.IsSuccess
                ? FormatScanStatusEvidence(evidence)
                : FormatScanStatusEvidenceSkip(evidence));
    }

    /// <summary>
    /// Reads the clock once and offsets each entry by its index in milliseconds. Entries for one
    /// plan therefore share a base time and sort in step order even if the clock is coarse.
    /// </summary>
    private static IReadOnlyList<ActionLogEntry> BuildLogEntries(IReadOnlyList<LineDryRunStep> steps, LineDryRunRequest request)
    {
        DateTimeOffset timestamp = DateTimeOffset.Now;
        List<ActionLogEntry> entries = new List<ActionLogEntry>();

        for (int index = 0; index < steps.Count; index++)
        {
            LineDryRunStep step = steps[index];
            entries.Add(BuildLogEntry(timestamp.AddMilliseconds(index), step, request));
        }

        return entries;
    }

    /// <summary>
    /// Attaches evidence details only to steps whose name matches a window or evidence constant and
    /// whose matching request field is present. Every other step gets an empty id, target and stop
    /// reason and null bounds.
    /// </summary>
    private static ActionLogEntry BuildLogEntry(DateTimeOffset timestamp, LineDryRunStep step, LineDryRunRequest request)
    {
        string evidenceId = string.Empty;
        string target = string.Empty;
        AutomationBounds? bounds = null;
        string stopReason = string.Empty;
        // For the window step, bounds come from the window target and the stop reason stays empty.
        if (string.Equals(step.ActionName, FindLineWindowActionName, StringComparison.Ordinal) && request.LineWindowTarget != null)
        {
            evidenceId = request.LineWindowEvidenceId;
            target = FormatWindowTarget(request.LineWindowTarget);
            bounds = request.LineWindowTarget.Bounds;
        }
        else if (string.Equals(step.ActionName, PrepareLineEvidenceActionName, StringComparison.Ordinal) && request.LineEvidence != null)
        {
            // Screenshot details are attached even when the capture did not succeed, so its stop
            // reason still reaches the log.
            evidenceId = request.LineEvidence.EvidenceId;
            target = request.LineEvidence.TargetSummary;
            bounds = request.LineEvidence.Bounds;
            stopReason = request.LineEvidence.StopReason;
        }
        else if (string.Equals(step.ActionName, LoadFriendListEvidenceActionName, StringComparison.Ordinal) && request.FriendListEvidence != null)
        {
            evidenceId = request.FriendListEvidence.EvidenceId;
            // A blank source path is replaced with a fixed label so the log target is never empty.
            target = string.IsNullOrWhiteSpace(request.FriendListEvidence.SourcePath)
                ? "Saved LINE friend list"
                : request.FriendListEvidence.SourcePath;
            stopReason = request.FriendListEvidence.StopReason;
        }
        else if (string.Equals(step.ActionName, LoadScanStatusEvidenceActionName, StringComparison.Ordinal) && request.ScanStatusEvidence != null)
        {
            evidenceId = request.ScanStatusEvidence.EvidenceId;
            target = string.IsNullOrWhiteSpace(request.ScanStatusEvidence.SourcePath)
                ? "LINE scan status"
                : request.ScanStatusEvidence.SourcePath;
            stopReason = request.ScanStatusEvidence.StopReason;
        }

        return new ActionLogEntry(
            timestamp,
            ToLogLevel(step.Status),
            SourceName,
            step.ActionName,
            step.Message,
            evidenceId,
            target,
            bounds,
            stopReason);
    }

    /// <summary>
    /// Succeeded maps to Information, Skipped to Trace, Blocked to Warning and Failed to Error. A
    /// plan made mostly of skipped steps therefore stays quiet at higher log levels, and any
    /// unlisted status falls back to Information.
    /// </summary>
    private static ActionLogLevel ToLogLevel(AutomationActionStatus status)
    {
        return status switch
        {
            AutomationActionStatus.Succeeded => ActionLogLevel.Information,
            AutomationActionStatus.Skipped => ActionLogLevel.Trace,
            AutomationActionStatus.Blocked => ActionLogLevel.Warning,
            AutomationActionStatus.Failed => ActionLogLevel.Error,
            _ => ActionLogLevel.Information
        };
    }

    /// <summary>
    /// One category reads "Selected category: Friends."; two read "Selected categories (2):
    /// Friends, family.".
    /// </summary>
    private static string FormatCategories(IReadOnlyList<string> categories)
    {
        return categories.Count == 1
            ? "Selected category: " + categories[0] + "."
            : $"Selected categories ({categories.Count}): {string.Join(", ", categories)}.";
    }

    /// <summary>
    /// A blank title or process name is replaced with a placeholder, so the message always has both
    /// parts.
    /// </summary>
    private static string FormatWindowTarget(Windows.WindowTarget target)
    {
        string title = string.IsNullOrWhiteSpace(target.Title) ? "(untitled)" : target.Title;
        string process = string.IsNullOrWhiteSpace(target.ProcessName) ? "unknown process" : target.ProcessName;
        return $"\"{title}\" ({process}), bounds {target.Bounds}, visible={target.IsVisible}, minimized={target.IsMinimized}";
    }

    private static string FormatLineEvidence(ScreenCaptureResult evidence)
    {
        string contentType = string.IsNullOrWhiteSpace(evidence.ImageContentType)
            ? string.Empty
            : " as " + evidence.ImageContentType;
        // ImageBytes is dereferenced only when HasImage is true, and the count reported is its raw
        // length.
        string image = evidence.HasImage
            ? $"{evidence.ImageBytes!.Length} image byte(s) captured{contentType}"
            : "no image bytes captured";
        return $"Evidence {evidence.EvidenceId} prepared for {evidence.TargetSummary}; capture bounds {evidence.Bounds}; desktop {evidence.DesktopBounds}; {image}.";
    }

    private static string FormatLineEvidenceSkip(ScreenCaptureResult evidence)
    {
        // An empty stop reason is shown as "capture-not-ready". The friend list and scan status
        // formatters below fall back to their own default reasons the same way.
        string reason = string.IsNullOrWhiteSpace(evidence.StopReason) ? "capture-not-ready" : evidence.StopReason;
        return "Evidence gate skipped (" + reason + "): " + evidence.Message;
    }

    private static string FormatFriendListEvidence(LineFriendListEvidence evidence)
    {
        string source = string.IsNullOrWhiteSpace(evidence.SourcePath)
            ? "in-memory list"
            : evidence.SourcePath;
        return $"Evidence {evidence.EvidenceId} loaded from {source}; {evidence.TotalCount} friend(s), {evidence.CategoryCount} categor(ies), {evidence.DuplicateLineCount} duplicate line(s), {evidence.InvalidLineCount} invalid line(s).";
    }

    private static string FormatFriendListEvidenceSkip(LineFriendListEvidence evidence)
    {
        string reason = string.IsNullOrWhiteSpace(evidence.StopReason)
            ? "line-friend-list-not-ready"
            : evidence.StopReason;
        return "Saved friend list evidence skipped (" + reason + "): " + evidence.Message;
    }

    private static string FormatScanStatusEvidence(LineFriendScanStatusEvidence evidence)
    {
        string source = string.IsNullOrWhiteSpace(evidence.SourcePath)
            ? "in-memory status"
            : evidence.SourcePath;
        return $"Evidence {evidence.EvidenceId} loaded from {source}; adopted={evidence.Adopted}, categories {evidence.CompletedCategories}/{evidence.ScannedCategories}, friends={evidence.TotalFriends}, duplicate={evidence.DuplicateFriends}.";
    }

    private static string FormatScanStatusEvidenceSkip(LineFriendScanStatusEvidence evidence)
    {
        string reason = string.IsNullOrWhiteSpace(evidence.StopReason)
            ? "line-friend-scan-status-not-ready"
            : evidence.StopReason;
        return "LINE scan status evidence skipped (" + reason + "): " + evidence.Message;
    }

    /// <summary>
    /// Unlike NormalizeName, a name that is empty after normalisation becomes the aggregate
    /// category name rather than an empty string.
    /// </summary>
    private static string NormalizeCategory(string? text)
    {
        string normalized = NormalizeName(text);
        return string.IsNullOrWhiteSpace(normalized) ? AggregateCategoryName : normalized;
    }

    /// <summary>
    /// Removes zero-width space, non-joiner and joiner characters, turns tabs into spaces, trims,
    /// and then collapses runs of spaces. So "A\t\tB" becomes "A  B" and then "A B".
    /// </summary>
    private static string NormalizeName(string? text)
    {
        if (text == null)
        {
            return string.Empty;
        }

        string normalized = text
            .Replace("\u200B", string.Empty)
            .Replace("\u200C", string.Empty)
            .Replace("\u200D", string.Empty)
            .Replace("\t", " ")
            .Trim();
        // This loops because one Replace pass only halves a run of spaces; four spaces need two
        // passes.
        while (normalized.IndexOf("  ", StringComparison.Ordinal) >= 0)
        {
            normalized = normalized.Replace("  ", " ");
        }

        return normalized;
    }

    /// <summary>
    /// Rejects a name that is longer than 32 characters after normalisation, contains a line break
    /// or a web address, or has no letter or digit, such as "---". It also rejects a name that
    /// equals a label in the fixed list, ignoring case. The aggregate name passes.
    /// </summary>
    private static bool IsCandidateCategory(string? text)
    {
        string normalized = NormalizeName(text);
        if (string.IsNullOrWhiteSpace(normalized) || normalized.Length > 32)
        {
            return false;
        }

        if (normalized.IndexOf("\n", StringComparison.Ordinal) >= 0 ||
            normalized.IndexOf("\r", StringComparison.Ordinal) >= 0 ||
            normalized.IndexOf("http://", StringComparison.OrdinalIgnoreCase) >= 0 ||
            normalized.IndexOf("https://", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return false;
        }

        // Labels are compared against the whole name, so a category that merely contains one of
        // them is still accepted.
        string[] blocked =
        {
            "LINE",
            "搜尋",
            "搜尋聊天和訊息",
            "聊天",
            "通話",
            "設定",
            "更多",
            "Keep",
            "LINE VOOM",
            "TODAY",
            "Yesterday",
            "今天",
            "昨天",
            "新增好友",
            "貼圖",
            "記事本",
            "相簿",
            "檔案",
            "選單",
            "最小化",
            "最大化",
            "關閉",
            "未讀",
            "OpenChat",
            "廣告",
            "AD"
        };

        for (int index = 0; index < blocked.Length; index++)
        {
            if (string.Equals(normalized, blocked[index], StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        // char.IsLetterOrDigit counts letters from any script, so names in non-Latin scripts pass
        // this test.
        for (int index = 0; index < normalized.Length; index++)
        {
            if (char.IsLetterOrDigit(normalized[index]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops the aggregate name whenever at least one specific category is present. It also repeats
    /// normalisation, the candidate checks and de-duplication, so these rules hold however the
    /// input list was produced.
    /// </summary>
    private static IReadOnlyList<string> FilterSendCategories(IReadOnlyList<string> categories)
    {
        var filtered = new List<string>();
        bool hasSpecificCategory = categories.Any(category => !IsAggregateCategory(category));

        for (int index = 0; index < categories.Count; index++)
        {
            string category = NormalizeCategory(categories[index]);
            if (!IsCandidateCategory(category) || (hasSpecificCategory && IsAggregateCategory(category)))
            {
                continue;
            }

            if (!ContainsCategory(filtered, category))
            {
                filtered.Add(category);
            }
        }

        return filtered;
    }

    /// <summary>
    /// Normalises first, so a whitespace-only entry also counts as the aggregate.
    /// </summary>
    private static bool IsAggregateCategory(string category)
    {
        return string.Equals(NormalizeCategory(category), AggregateCategoryName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Scans linearly and normalises both sides before a case-insensitive comparison, so "Friends "
    /// and "friends" match.
    /// </summary>
    private static bool ContainsCategory(IReadOnlyList<string> list, string category)
    {
        for (int index = 0; index < list.Count; index++)
        {
            if (string.Equals(NormalizeCategory(list[index]), NormalizeCategory(category), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
