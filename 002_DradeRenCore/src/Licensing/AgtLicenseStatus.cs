namespace DradeRen.Core.Licensing;

/// <summary>
/// This machine's licence state as the service worked it out. Serial is null when the machine is
/// not registered; LicenseExpiresAt and LicenseDaysRemaining are null without a licence.
/// </summary>
public sealed record AgtLicenseStatus
{
    public AgtLicenseMode Mode { get; init; }

    public bool IsActivated { get; init; }

    public bool IsBlocked => this.Mode == AgtLicenseMode.Blocked;

    public string? Serial { get; init; }

    public string MachineId { get; init; } = string.Empty;

    public string LicenseFilePath { get; init; } = string.Empty;

    public int TrialDaysRemaining { get; init; }

    public DateTime? LicenseExpiresAt { get; init; }

    public int? LicenseDaysRemaining { get; init; }

    /// <summary>
    /// "server" when the dates were judged by the licence server's clock, "local" otherwise.
    /// </summary>
    public string TimeSource { get; init; } = string.Empty;

    public string Message { get; init; } = string.Empty;
}
