/*
 * Checks how the legacy settings store parses a key=value file, that it refuses to save, and that
 * its load and save results feed the robot settings readiness evidence. Load skips comments, blank
 * lines and lines without a separator, trims keys and values, and replaces or adds its own
 * Settings.* keys. The readiness test loads the settings file shipped in the repository, then a
 * copy with one summary key removed.
 */
using DradeRen.Core.Settings;
using Xunit;

namespace DradeRen.Core.Tests.Settings;

public sealed class LegacySettingsStoreTests : IDisposable
{
    /// <summary>
    /// The subdirectory is created at once, so Dispose can delete it without checking.
    /// </summary>
    private readonly string directory = Directory.CreateTempSubdirectory("legacy-settings-").FullName;

    public void Dispose() => Directory.Delete(directory, recursive: true);

    [Fact]
    public void LoadReadsKeyValueLinesAndTheStoreOwnsTheFileKeys()
    {
        string path = Path.Combine(directory, "LegacySettings.ini");
        // A comment, a blank line, a padded pair whose value contains '=', a line with no
        // separator, an empty value, and two Settings.* keys the store overrides.
        File.WriteAllLines(path, new[]
        {
            "# comment=ignored",
            "",
            "  Input.MousePoint = X=1, Y=2  ",
            "no separator here",
            "Line.CategoryList=",
            "Settings.Status=Broken",
            "Settings.FilePath=C:\\elsewhere.ini"
        });

        SettingsLoadResult result = new LegacySettingsStore(path).Load("legacy");

        Assert.True(result.IsSuccess, result.Message);
        Assert.Equal("legacy", result.ProfileName);
        // Found under a lowercase key, so lookups ignore case; the value keeps the text after the
        // first '=' and is trimmed.
        Assert.Equal("X=1, Y=2", result.Values["input.mousepoint"]);
        Assert.Equal(string.Empty, result.Values["Line.CategoryList"]);
        // The file's Settings.Status and Settings.FilePath are replaced by the store's own values,
        // and RootPath and FileExists are added.
        Assert.Equal("Loaded", result.Values["Settings.Status"]);
        Assert.Equal(path, result.Values["Settings.FilePath"]);
        Assert.Equal(directory, result.Values["Settings.RootPath"]);
        Assert.Equal("True", result.Values["Settings.FileExists"]);
        // 6 = Input.MousePoint, Line.CategoryList and the four Settings.* keys; the comment, blank
        // and separator-less lines add nothing.
        Assert.Equal(6, result.Values.Count);
    }

    [Fact]
    public void SaveIsRefusedAsReadOnlyAndLeavesTheFileUntouched()
    {
        string path = Path.Combine(directory, "LegacySettings.ini");
        File.WriteAllText(path, "Automation.SearchDelaySeconds=3\n");
        var store = new LegacySettingsStore(path);

        SettingsSaveResult result = store.Save(
            "legacy",
            new Dictionary<string, string> { ["Automation.SearchDelaySeconds"] = "4" });

        Assert.False(result.IsSuccess);
        Assert.Contains("read-only", result.Message);
        Assert.Equal("Automation.SearchDelaySeconds=3\n", File.ReadAllText(path));
        // A load after the refused save still returns the value written to the file.
        Assert.Equal("3", store.Load("legacy").Values["Automation.SearchDelaySeconds"]);
    }

    [Fact]
    public void ShippedDefaultFileGivesReadyEvidenceAndAFileMissingAKeyDoesNot()
    {
        var readiness = new RobotSettingsReadinessEvidenceService();
        // The shipped default file is found from the repository root, so the test reads the real
        // file rather than a copy.
        string shipped = Path.Combine(FindRepositoryRoot(), "002_DradeRenCore", "src", "Settings", "LegacySettings.ini");
        var shippedStore = new LegacySettingsStore(shipped);

        // Readiness is built from both the load and the refused save, here a save with no values.
        RobotSettingsReadinessEvidence ready = readiness.Build(
            shippedStore.Load("legacy"),
            shippedStore.Save("legacy", new Dictionary<string, string>()));

        Assert.True(ready.IsReady, ready.Message);

        string partial = Path.Combine(directory, "partial.ini");
        // The copy drops only the Screen.ProfileSummary line, and that is enough to make the
        // summary incomplete.
        File.WriteAllLines(partial, File.ReadAllLines(shipped).Where(line => !line.StartsWith("Screen.ProfileSummary=")));
        var partialStore = new LegacySettingsStore(partial);

        RobotSettingsReadinessEvidence incomplete = readiness.Build(
            partialStore.Load("legacy"),
            partialStore.Save("legacy", new Dictionary<string, string>()));

        Assert.Equal("robot-settings-summary-incomplete", incomplete.StopReason);
    }

    /// <summary>
    /// Walks up from the test output folder until a folder holding DradeRen.sln is found, and
    /// throws if the file-system root is passed.
    /// </summary>
    private static string FindRepositoryRoot()
    {
        var current = new DirectoryInfo(AppContext.BaseDirectory);
        while (current is not null && !File.Exists(Path.Combine(current.FullName, "DradeRen.sln")))
        {
            current = current.Parent;
        }

        return current?.FullName ?? throw new InvalidOperationException("DradeRen.sln was not found above the test output.");
    }
}
