using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Licensing;

/// <summary>
/// Keeps this machine's licence. Registering sends the serial and machine id to the licence
/// server (address from the AGT_LICENSE_SERVER_URL environment variable) and keeps its accepted
/// reply as the licence file; the file is read back through the same parser on every load, so a
/// file made for another machine or serial is not accepted. The trial record keeps the first and
/// the latest day the program was seen: the trial runs out TrialDays after the first, and a clock
/// set back before the latest blocks the program.
/// </summary>
public sealed class AgtLicenseService
{
    private const string DateFormat = "yyyy-MM-dd";

    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    public Uri PurchaseUri => new(GetServerUri(), "purchase");

    public Uri BuildRenewalUri(string? serial)
    {
        return new Uri(GetServerUri(), "renew?sn=" + Uri.EscapeDataString(AgtLicenseSerial.Normalize(serial ?? string.Empty)));
    }

    public Task<AgtLicenseStatus> LoadStatusAsync()
    {
        return BuildStatusAsync(DateTime.Now, "local");
    }

    /// <summary>
    /// A malformed serial throws before the server is called. A refusal throws with the server's
    /// message and leaves the licence file as it was.
    /// </summary>
    public async Task<AgtLicenseStatus> ActivateAsync(string serial)
    {
        string normalizedSerial = AgtLicenseSerial.NormalizeAndValidate(serial);
        string machineId = GetMachineId();
        (string replyText, DateTime? serverTime) = await PostAsync("Reg", normalizedSerial, machineId).ConfigureAwait(false);
        AgtLicenseResponseParser.ParseActivation(replyText, normalizedSerial, machineId);

        Directory.CreateDirectory(AgtLicenseConstants.LicenseDirectory);
        await File.WriteAllTextAsync(AgtLicenseConstants.LicenseFilePath, normalizedSerial + "\n" + replyText).ConfigureAwait(false);
        return await BuildStatusAsync(serverTime ?? DateTime.Now, serverTime.HasValue ? "server" : "local").ConfigureAwait(false);
    }

    /// <summary>
    /// Only a licence valid for this machine can be deactivated; the file is removed once the
    /// server confirms.
    /// </summary>
    public async Task<AgtLicenseStatus> DeactivateAsync()
    {
        string machineId = GetMachineId();
        StoredLicense? license = await ReadLicenseAsync(machineId).ConfigureAwait(false);
        if (license is null || !license.IsValid)
        {
            throw new AgtLicenseException("此電腦沒有有效的註冊，無法反註冊。");
        }

        (string replyText, DateTime? serverTime) = await PostAsync("AntiReg", license.Serial, machineId).ConfigureAwait(false);
        AgtLicenseResponseParser.ParseDeactivation(replyText, license.Serial, machineId);

        File.Delete(AgtLicenseConstants.LicenseFilePath);
        return await BuildStatusAsync(serverTime ?? DateTime.Now, serverTime.HasValue ? "server" : "local").ConfigureAwait(false);
    }

    private static async Task<AgtLicenseStatus> BuildStatusAsync(DateTime now, string timeSource)
    {
        DateTime today = now.Date;
        string machineId = GetMachineId();
        TrialRecord? trial = await ReadOrStartTrialAsync(today).ConfigureAwait(false);
        StoredLicense? license = await ReadLicenseAsync(machineId).ConfigureAwait(false);
        bool isActivated = license?.IsValid == true;

        var status = new AgtLicenseStatus
        {
            MachineId = machineId,
            LicenseFilePath = AgtLicenseConstants.LicenseFilePath,
            IsActivated = isActivated,
            Serial = isActivated ? license!.Serial : null,
            LicenseExpiresAt = isActivated ? license!.ExpiresAt : null,
            LicenseDaysRemaining = isActivated ? (license!.ExpiresAt - today).Days : null,
            TimeSource = timeSource,
        };

        if (trial is not null && today < trial.LastSeen)
        {
            return status with
            {
                Mode = AgtLicenseMode.Blocked,
                Message = string.Format(CultureInfo.InvariantCulture, "系統日期早於上次使用日期 {0}，請校正電腦時間。", trial.LastSeen.ToString(DateFormat, CultureInfo.InvariantCulture)),
            };
        }

        if (isActivated)
        {
            return status.LicenseDaysRemaining < 0
                ? status with
                {
                    Mode = AgtLicenseMode.Blocked,
                    Message = string.Format(CultureInfo.InvariantCulture, "授權已於 {0} 到期，請續約。", license!.ExpiresAt.ToString(DateFormat, CultureInfo.InvariantCulture)),
                }
                : status with { Mode = AgtLicenseMode.Activated };
        }

        if (license is not null)
        {
            return status with { Mode = AgtLicenseMode.Blocked, Message = "授權檔與此電腦不符或已損毀，請重新註冊。" };
        }

        if (trial is null)
        {
            return status with { Mode = AgtLicenseMode.Blocked, Message = "試用記錄已損毀，請註冊序號。" };
        }

        int trialDaysRemaining = AgtLicenseConstants.TrialDays - (today - trial.FirstUse).Days;
        return trialDaysRemaining > 0
            ? status with { Mode = AgtLicenseMode.Trial, TrialDaysRemaining = trialDaysRemaining }
            : status with { Mode = AgtLicenseMode.Blocked, Message = "試用期已結束，請購買並註冊序號。" };
    }

    /// <summary>
    /// A missing record starts the trial today. A record that cannot be read gives null and is
    /// left as it is, so damaging it never starts a new trial. The latest day only moves forward.
    /// </summary>
    private static async Task<TrialRecord?> ReadOrStartTrialAsync(DateTime today)
    {
        string path = AgtLicenseConstants.TrialRecordFilePath;
        TrialRecord record;
        if (!File.Exists(path))
        {
            record = new TrialRecord(today, today);
        }
        else
        {
            string[] lines = await File.ReadAllLinesAsync(path).ConfigureAwait(false);
            if (!TryReadDate(lines, "FirstUse", out DateTime firstUse) || !TryReadDate(lines, "LastSeen", out DateTime lastSeen))
            {
                return null;
            }

            record = new TrialRecord(firstUse, lastSeen);
            if (today <= lastSeen)
            {
                return record;
            }
        }

        Directory.CreateDirectory(AgtLicenseConstants.LicenseDirectory);
        await File.WriteAllLinesAsync(
            path,
            new[]
            {
                "FirstUse=" + record.FirstUse.ToString(DateFormat, CultureInfo.InvariantCulture),
                "LastSeen=" + today.ToString(DateFormat, CultureInfo.InvariantCulture),
            }).ConfigureAwait(false);
        return record;
    }

    private static bool TryReadDate(string[] lines, string key, out DateTime value)
    {
        string? line = lines.FirstOrDefault(item => item.StartsWith(key + "=", StringComparison.Ordinal));
        value = default;
        return line is not null
            && DateTime.TryParseExact(line[(key.Length + 1)..].Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
    }

    /// <summary>
    /// The licence file holds the serial on its first line and the server's accepted reply after
    /// it; it is valid only when that reply still parses for this serial and this machine.
    /// </summary>
    private static async Task<StoredLicense?> ReadLicenseAsync(string machineId)
    {
        string path = AgtLicenseConstants.LicenseFilePath;
        if (!File.Exists(path))
        {
            return null;
        }

        string text = await File.ReadAllTextAsync(path).ConfigureAwait(false);
        int lineEnd = text.IndexOf('\n');
        if (lineEnd <= 0)
        {
            return new StoredLicense(string.Empty, default, false);
        }

        string serial = text[..lineEnd].Trim();
        try
        {
            Dictionary<string, string> reply = AgtLicenseResponseParser.ParseActivation(text[(lineEnd + 1)..], serial, machineId);
            return new StoredLicense(AgtLicenseSerial.Normalize(serial), AgtLicenseResponseParser.ReadExpiryDate(reply)!.Value, true);
        }
        catch (AgtLicenseException)
        {
            return new StoredLicense(serial, default, false);
        }
    }

    private static async Task<(string Text, DateTime? ServerTime)> PostAsync(string key, string serial, string machineId)
    {
        Uri serverUri = GetServerUri();
        using var content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["key"] = key,
            ["SN"] = serial,
            ["CPUID"] = machineId,
        });

        try
        {
            using HttpResponseMessage response = await HttpClient.PostAsync(serverUri, content).ConfigureAwait(false);
            string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (text, response.Headers.Date?.LocalDateTime);
        }
        catch (HttpRequestException exception)
        {
            throw new AgtLicenseException("無法連線授權伺服器，請確認網路後再試。", exception);
        }
        catch (TaskCanceledException exception)
        {
            throw new AgtLicenseException("授權伺服器沒有回應，請稍後再試。", exception);
        }
    }

    private static Uri GetServerUri()
    {
        string? value = Environment.GetEnvironmentVariable(AgtLicenseConstants.ServerUrlEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(value)
            || !Uri.TryCreate(value.Trim(), UriKind.Absolute, out Uri? uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            throw new AgtLicenseException("未設定授權伺服器位址，請設定環境變數 " + AgtLicenseConstants.ServerUrlEnvironmentVariable + "。");
        }

        return uri;
    }

    /// <summary>
    /// A 12-digit number derived from the machine name, the same on every run of this machine.
    /// </summary>
    private static string GetMachineId()
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
        ulong value = BitConverter.ToUInt64(hash, 0) % 1_000_000_000_000UL;
        return value.ToString("D12", CultureInfo.InvariantCulture);
    }

    private sealed record TrialRecord(DateTime FirstUse, DateTime LastSeen);

    private sealed record StoredLicense(string Serial, DateTime ExpiresAt, bool IsValid);
}
