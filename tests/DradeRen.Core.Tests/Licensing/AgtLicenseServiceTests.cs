/*
 * These tests work out trial and licence status from records left on disk and run
 * AgtLicenseService.LoadStatusAsync against them. The trial record keeps FirstUse and LastSeen
 * dates. The licence file is valid only for this machine's id and until its DenyDate, inclusive. A
 * clock earlier than LastSeen, or a damaged trial record, blocks use without rewriting the record.
 * Each test swaps XDG_DATA_HOME for a fresh folder and restores it on Dispose.
 */
using System.Globalization;
using DradeRen.Core.Licensing;
using Xunit;

namespace DradeRen.Core.Tests.Licensing;

/// <summary>
/// Tests in this collection change the process-wide XDG_DATA_HOME, so they must not run in
/// parallel.
/// </summary>
[CollectionDefinition(nameof(LicenceEnvironmentCollection), DisableParallelization = true)]
public sealed class LicenceEnvironmentCollection
{
}

/// <summary>
/// Trial and expiry rules, worked out from the records the service keeps. Each test points the
/// user data folder (XDG_DATA_HOME, where LocalApplicationData points here) at a fresh directory
/// and writes the records a previous run would have left.
/// </summary>
[Collection(nameof(LicenceEnvironmentCollection))]
public sealed class AgtLicenseServiceTests : IDisposable
{
    private const string Serial = "1234567812345678123456781234567812345678";

    private readonly string? originalDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string dataHome = Path.Combine(Path.GetTempPath(), "agt-license-rules-" + Guid.NewGuid().ToString("N"));
    private readonly AgtLicenseService service = new();

    public AgtLicenseServiceTests()
    {
        // xUnit runs the constructor for each test, so every test starts with an empty data
        // folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.dataHome);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.originalDataHome);
        if (Directory.Exists(this.dataHome))
        {
            Directory.Delete(this.dataHome, true);
        }
    }

    [Fact]
    public async Task Trial_CountsDownFromTheFirstDayAndMovesTheLastSeenDayForward()
    {
        // First use three days ago leaves TrialDays - 3 days, and LastSeen is rewritten to today.
        WriteTrialRecord(firstUseDaysAgo: 3, lastSeenDaysAgo: 1);

        AgtLicenseStatus status = await this.service.LoadStatusAsync();

        Assert.Equal(AgtLicenseMode.Trial, status.Mode);
        Assert.Equal(AgtLicenseConstants.TrialDays - 3, status.TrialDaysRemaining);
        Assert.Contains("LastSeen=" + Day(0), File.ReadAllLines(AgtLicenseConstants.TrialRecordFilePath));
    }

    [Fact]
    public async Task Trial_EndsAfterTheTrialDays()
    {
        // First use exactly TrialDays ago leaves 0 days, which blocks.
        WriteTrialRecord(firstUseDaysAgo: AgtLicenseConstants.TrialDays, lastSeenDaysAgo: 0);

        AgtLicenseStatus status = await this.service.LoadStatusAsync();

        Assert.Equal(AgtLicenseMode.Blocked, status.Mode);
        Assert.Equal(0, status.TrialDaysRemaining);
        Assert.Equal("試用期已結束，請購買並註冊序號。", status.Message);
    }

    [Fact]
    public async Task ClockSetBeforeTheLastSeenDay_BlocksEvenAValidLicence()
    {
        // This first load only learns the machine id that the licence file must carry.
        string machineId = (await this.service.LoadStatusAsync()).MachineId;
        WriteLicenseFile(machineId, expiresInDays: 30);
        // A lastSeenDaysAgo of -2 puts LastSeen two days after today, and the test expects
        // LastSeen to stay there.
        WriteTrialRecord(firstUseDaysAgo: 1, lastSeenDaysAgo: -2);

        AgtLicenseStatus status = await this.service.LoadStatusAsync();

        Assert.Equal(AgtLicenseMode.Blocked, status.Mode);
        Assert.StartsWith("系統日期早於上次使用日期", status.Message);
        Assert.Contains("LastSeen=" + Day(-2), File.ReadAllLines(AgtLicenseConstants.TrialRecordFilePath));
    }

    [Fact]
    public async Task DamagedTrialRecord_BlocksAndIsNotRestarted()
    {
        Directory.CreateDirectory(AgtLicenseConstants.LicenseDirectory);
        // "soon" is not a date, and the test expects the record to stay as it is instead of a new
        // trial starting.
        File.WriteAllText(AgtLicenseConstants.TrialRecordFilePath, "FirstUse=soon");

        AgtLicenseStatus status = await this.service.LoadStatusAsync();

        Assert.Equal(AgtLicenseMode.Blocked, status.Mode);
        Assert.Equal("FirstUse=soon", File.ReadAllText(AgtLicenseConstants.TrialRecordFilePath));
    }

    /// <summary>
    /// Expiry today (0) still counts, one day past blocks, and a licence for another machine id
    /// blocks rather than counting.
    /// </summary>
    [Theory]
    [InlineData(true, 10, AgtLicenseMode.Activated, true)]
    [InlineData(true, 0, AgtLicenseMode.Activated, true)]
    [InlineData(true, -1, AgtLicenseMode.Blocked, true)]
    [InlineData(false, 10, AgtLicenseMode.Blocked, false)]
    public async Task LicenceFile_CountsForThisMachineUntilItsExpiryDay(bool forThisMachine, int expiresInDays, AgtLicenseMode expectedMode, bool expectedActivated)
    {
        string machineId = (await this.service.LoadStatusAsync()).MachineId;
        WriteLicenseFile(forThisMachine ? machineId : "1" + machineId, expiresInDays);

        AgtLicenseStatus status = await this.service.LoadStatusAsync();

        Assert.Equal(expectedMode, status.Mode);
        Assert.Equal(expectedActivated, status.IsActivated);
        // DenyDate is today plus expiresInDays, so that is the number of days remaining reported.
        Assert.Equal(expectedActivated ? expiresInDays : null, status.LicenseDaysRemaining);
        Assert.Equal(expectedActivated ? Serial : null, status.Serial);
    }

    [Fact]
    public async Task Deactivate_WithoutAValidLicence_IsRefusedBeforeTheServer()
    {
        // The fresh folder holds no licence file, so the refusal comes with its own message.
        AgtLicenseException exception = await Assert.ThrowsAsync<AgtLicenseException>(() => this.service.DeactivateAsync());

        Assert.Equal("此電腦沒有有效的註冊，無法反註冊。", exception.Message);
    }

    private static string Day(int daysAgo)
    {
        // Day(n) is n days before today in yyyy-MM-dd form, so a negative n lies in the future.
        return DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static void WriteTrialRecord(int firstUseDaysAgo, int lastSeenDaysAgo)
    {
        Directory.CreateDirectory(AgtLicenseConstants.LicenseDirectory);
        File.WriteAllLines(AgtLicenseConstants.TrialRecordFilePath, new[] { "FirstUse=" + Day(firstUseDaysAgo), "LastSeen=" + Day(lastSeenDaysAgo) });
    }

    /// <summary>
    /// The file as the service keeps it after an accepted activation: the serial, then the reply.
    /// </summary>
    private static void WriteLicenseFile(string machineId, int expiresInDays)
    {
        Directory.CreateDirectory(AgtLicenseConstants.LicenseDirectory);
        File.WriteAllText(
            AgtLicenseConstants.LicenseFilePath,
            Serial + "\n{\"SN\":\"" + Serial + "\",\"CPUID\":\"" + machineId + "\",\"DenyDate\":\"" + Day(-expiresInDays) + "\"}");
    }
}
