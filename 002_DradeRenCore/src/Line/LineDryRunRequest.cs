/*
 * Holds the settings and evidence that a read-only LINE friends plan is built from, as an
 * immutable value. FromSettings fills the setting fields from a loaded settings dictionary and
 * falls back to fixed defaults for missing, blank or unparseable entries. It leaves the window and
 * evidence fields empty. Callers then attach the window snapshot and the evidence with the With
 * methods. Each of these returns a new instance that copies every other field, so chaining them in
 * any order gives the same result. All construction goes through one constructor, so its null and
 * range rules apply to every instance.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Screen;
using DradeRen.Core.Settings;
using DradeRen.Core.Windows;

namespace DradeRen.Core.Line;

/// <summary>
/// Immutable inputs for one read-only LINE friends plan.
/// </summary>
public sealed class LineDryRunRequest
{
    /// <summary>
    /// Normalises every input so readers never see null strings or negative numbers. String
    /// arguments default to empty, timing and count values are floored at zero, and the window
    /// target and evidence objects stay null when absent.
    /// </summary>
    public LineDryRunRequest(
        string profileName,
        string settingsStatus,
        string settingsFilePath,
        string workMode,
        string categoryList,
        bool autoLaunchEnabled,
        string appPath,
        int launchWaitSeconds,
        int textSendSettleMilliseconds,
        int nextTargetSettleMilliseconds,
        int runTargetCount,
        WindowTarget? lineWindowTarget = null,
        string lineWindowStatus = "",
        string lineWindowEvidenceId = "",
        ScreenCaptureResult? lineEvidence = null,
        LineFriendListEvidence? friendListEvidence = null,
        LineFriendScanStatusEvidence? scanStatusEvidence = null)
    {
        // A blank or whitespace-only profile name becomes "legacy". Other names are trimmed, so "
        // Work " is stored as "Work".
        ProfileName = string.IsNullOrWhiteSpace(profileName) ? "legacy" : profileName.Trim();
        SettingsStatus = settingsStatus ?? string.Empty;
        SettingsFilePath = settingsFilePath ?? string.Empty;
        WorkMode = workMode ?? string.Empty;
        CategoryList = categoryList ?? string.Empty;
        AutoLaunchEnabled = autoLaunchEnabled;
        AppPath = appPath ?? string.Empty;
        // Negative timings and counts collapse to zero, so a parsed -5 becomes 0. Zero itself is
        // kept; for RunTargetCount, zero is what the planner reports as no run target count
        // configured.
        LaunchWaitSeconds = Math.Max(0, launchWaitSeconds);
        TextSendSettleMilliseconds = Math.Max(0, textSendSettleMilliseconds);
        NextTargetSettleMilliseconds = Math.Max(0, nextTargetSettleMilliseconds);
        RunTargetCount = Math.Max(0, runTargetCount);
        LineWindowTarget = lineWindowTarget;
        LineWindowStatus = lineWindowStatus ?? string.Empty;
        LineWindowEvidenceId = lineWindowEvidenceId ?? string.Empty;
        LineEvidence = lineEvidence;
        FriendListEvidence = friendListEvidence;
        ScanStatusEvidence = scanStatusEvidence;
    }

    public string ProfileName { get; }

    public string SettingsStatus { get; }

    public string SettingsFilePath { get; }

    public string WorkMode { get; }

    public string CategoryList { get; }

    public bool AutoLaunchEnabled { get; }

    public string AppPath { get; }

    public int LaunchWaitSeconds { get; }

    public int TextSendSettleMilliseconds { get; }

    public int NextTargetSettleMilliseconds { get; }

    public int RunTargetCount { get; }

    /// <summary>
    /// Stays null until WithLineWindowSnapshot supplies the snapshot's primary target. The planner
    /// marks the window step as succeeded only when this is set.
    /// </summary>
    public WindowTarget? LineWindowTarget { get; }

    public string LineWindowStatus { get; }

    public string LineWindowEvidenceId { get; }

    public ScreenCaptureResult? LineEvidence { get; }

    public LineFriendListEvidence? FriendListEvidence { get; }

    public LineFriendScanStatusEvidence? ScanStatusEvidence { get; }

    /// <summary>
    /// Builds a request from loaded settings only, leaving the window and evidence fields null.
    /// Each key is read as text, so a missing key, a blank value and a value that fails to parse
    /// all yield the same default.
    /// </summary>
    public static LineDryRunRequest FromSettings(SettingsLoadResult settings)
    {
        if (settings == null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        IReadOnlyDictionary<string, string> values = settings.Values;

        // Auto launch reads Line.AutoLaunchEnabled first and, when that key is missing or blank,
        // uses Line.AutoLaunch, defaulting to "Disabled". So AutoLaunch="Yes" with no
        // AutoLaunchEnabled key gives true. The other defaults are a 30 s launch wait, 900 ms and
        // 700 ms settle times, and a run target count of 0.
        return new LineDryRunRequest(
            settings.ProfileName,
            GetValue(values, "Settings.Status", string.Empty),
            GetValue(values, "Settings.FilePath", string.Empty),
            GetValue(values, "Automation.WorkMode", string.Empty),
            GetValue(values, "Line.CategoryList", string.Empty),
            GetBoolean(values, "Line.AutoLaunchEnabled", GetValue(values, "Line.AutoLaunch", "Disabled")),
            GetValue(values, "Line.AppPath", string.Empty),
            GetInt(values, "Line.LaunchWaitSeconds", 30),
            GetInt(values, "Line.TextSendSettleMilliseconds", 900),
            GetInt(values, "Line.NextTargetSettleMilliseconds", 700),
            GetInt(values, "Automation.RunTargetCount", 0));
    }

    /// <summary>
    /// Copies the snapshot's primary target, message and evidence id into the window fields and
    /// keeps everything else. A null snapshot throws instead of clearing these fields. A snapshot
    /// whose primary target is null leaves LineWindowTarget null, and the planner then shows the
    /// snapshot message as its skip text.
    /// </summary>
    public LineDryRunRequest WithLineWindowSnapshot(WindowTargetSnapshot snapshot)
    {
        if (snapshot == null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        return new LineDryRunRequest(
            ProfileName,
            SettingsStatus,
            SettingsFilePath,
            WorkMode,
            CategoryList,
            AutoLaunchEnabled,
            AppPath,
            LaunchWaitSeconds,
            TextSendSettleMilliseconds,
            NextTargetSettleMilliseconds,
            RunTargetCount,
            snapshot.PrimaryTarget,
            snapshot.Message,
            snapshot.EvidenceId,
            LineEvidence,
            FriendListEvidence,
            ScanStatusEvidence);
    }

    /// <summary>
    /// Returns a copy with the screenshot evidence replaced. A null argument throws, so evidence
    /// can be attached this way but not removed.
    /// </summary>
    public LineDryRunRequest WithLineEvidence(ScreenCaptureResult lineEvidence)
    {
        if (lineEvidence == null)
        {
            throw new ArgumentNullException(nameof(lineEvidence));
        }

        return new LineDryRunRequest(
            ProfileName,
            SettingsStatus,
            SettingsFilePath,
            WorkMode,
            CategoryList,
            AutoLaunchEnabled,
            AppPath,
            LaunchWaitSeconds,
            TextSendSettleMilliseconds,
            NextTargetSettleMilliseconds,
            RunTargetCount,
            LineWindowTarget,
            LineWindowStatus,
            LineWindowEvidenceId,
            lineEvidence,
            FriendListEvidence,
            ScanStatusEvidence);
    }

    /// <summary>
    /// Uses the same copy pattern for the saved friend list evidence, with the same null check.
    /// </summary>
    public LineDryRunRequest WithFriendListEvidence(LineFriendListEvidence friendListEvidence)
    {
        if (friendListEvidence == null)
        {
            throw new ArgumentNullException(nameof(friendListEvidence));
        }

        return new LineDryRunRequest(
            ProfileName,
            SettingsStatus,
            SettingsFilePath,
            WorkMode,
            CategoryList,
            AutoLaunchEnabled,
            AppPath,
            LaunchWaitSeconds,
            TextSendSettleMilliseconds,
            NextTargetSettleMilliseconds,
            RunTargetCount,
            LineWindowTarget,
            LineWindowStatus,
            LineWindowEvidenceId,
            LineEvidence,
            friendListEvidence,
            ScanStatusEvidence);
    }

    /// <summary>
    /// Uses the same copy pattern for the scan status evidence. All four With methods pass the
    /// remaining fields through unchanged.
    /// </summary>
    public LineDryRunRequest WithScanStatusEvidence(LineFriendScanStatusEvidence scanStatusEvidence)
    {
        if (scanStatusEvidence == null)
        {
            throw new ArgumentNullException(nameof(scanStatusEvidence));
        }

        return new LineDryRunRequest(
            ProfileName,
            SettingsStatus,
            SettingsFilePath,
            WorkMode,
            CategoryList,
            AutoLaunchEnabled,
            AppPath,
            LaunchWaitSeconds,
            TextSendSettleMilliseconds,
            NextTargetSettleMilliseconds,
            RunTargetCount,
            LineWindowTarget,
            LineWindowStatus,
            LineWindowEvidenceId,
            LineEvidence,
            FriendListEvidence,
            scanStatusEvidence);
    }

    /// <summary>
    /// Treats a present but blank value like a missing key, so a Line.AppPath made only of spaces
    /// yields the fallback rather than whitespace.
    /// </summary>
    private static string GetValue(IReadOnlyDictionary<string, string> values, string key, string fallback)
    {
        return values.TryGetValue(key, out string? value) && !string.IsNullOrWhiteSpace(value)
            ? value
            : fallback;
    }

    /// <summary>
    /// Uses int.TryParse, so "abc", "1.5" or an empty value return the fallback. A value such as
    /// "-3" does parse and is then clamped to zero by the constructor.
    /// </summary>
    private static int GetInt(IReadOnlyDictionary<string, string> values, string key, int fallback)
    {
        string value = GetValue(values, key, string.Empty);
        return int.TryParse(value, out int parsed) ? parsed : fallback;
    }

    /// <summary>
    /// Only True, 1, Yes or Enabled, in any case, count as true; any other text, including "On" or
    /// the "Disabled" default, gives false. The fallback is text rather than a bool so the caller
    /// can pass a second key's value as the default.
    /// </summary>
    private static bool GetBoolean(IReadOnlyDictionary<string, string> values, string key, string fallback)
    {
        string value = GetValue(values, key, fallback);
        return string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "1", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "Yes", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(value, "Enabled", StringComparison.OrdinalIgnoreCase);
    }
}
