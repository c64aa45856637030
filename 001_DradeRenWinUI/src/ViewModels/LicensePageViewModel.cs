/*
 * Backs the license page by turning license service results into display strings and info-bar
 * settings. RefreshAsync, RegisterAsync and UnregisterAsync each run through
 * RunWithBusyStateAsync, await one service call, and pass the returned status to ApplyStatus or
 * the caught exception to ApplyException. The initial property values are placeholders ("-" or
 * localized "Checking" text) that remain until the first call completes. Setters raise no change
 * notifications, so values have to be read again after an operation finishes.
 */
using System;
using System.Threading.Tasks;
using DradeRen.Core.Licensing;
using DradeRen.WinUI.Localization;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

internal sealed class LicensePageViewModel
{
    /// <summary>
    /// A single service instance serves every operation of this view model, and PurchaseUri and
    /// RenewalUri are read from it.
    /// </summary>
    private readonly AgtLicenseService licenseService = new();

    public string SerialInput { get; set; } = string.Empty;

    public AgtLicenseStatus? Status { get; private set; }

    public bool IsBusy { get; private set; }

    public string ModeText { get; private set; } = LocalizedStrings.Get("License.Mode.Checking", "Checking");

    public string StatusMessage { get; private set; } = LocalizedStrings.Get("License.Status.Checking", "Checking license status.");

    public string MachineId { get; private set; } = "-";

    public string LicenseFilePath { get; private set; } = AgtLicenseConstants.LicenseFilePath;

    public string SerialText { get; private set; } = "-";

    public string TrialText { get; private set; } = "-";

    public string ExpiryText { get; private set; } = "-";

    public string TimeSourceText { get; private set; } = "-";

    public InfoBarSeverity InfoSeverity { get; private set; } = InfoBarSeverity.Informational;

    public string InfoTitle { get; private set; } = LocalizedStrings.Get("License.Info.Title.Ready", "License");

    public string InfoMessage { get; private set; } = LocalizedStrings.Get("License.Info.Message.Ready", "Status will appear here.");

    public bool CanRegister => !this.IsBusy && !string.IsNullOrWhiteSpace(this.SerialInput);

    /// <summary>
    /// True only once a loaded status reports activation, so it stays false before the first
    /// refresh completes.
    /// </summary>
    public bool CanUnregister => !this.IsBusy && this.Status?.IsActivated == true;

    /// <summary>
    /// The ?? falls back to SerialInput only when Status or its Serial is null: if Serial is an
    /// empty string, SerialInput is ignored and CanRenew is false even with text typed.
    /// </summary>
    public bool CanRenew => !this.IsBusy && !string.IsNullOrWhiteSpace(this.Status?.Serial ?? this.SerialInput);

    public Uri PurchaseUri => this.licenseService.PurchaseUri;

    /// <summary>
    /// Uses the same serial choice as CanRenew, so the link matches whatever enabled the renew
    /// action.
    /// </summary>
    public Uri RenewalUri => this.licenseService.BuildRenewalUri(this.Status?.Serial ?? this.SerialInput);

    public async Task RefreshAsync()
    {
        await this.RunWithBusyStateAsync(async () =>
        {
            try
            {
                // Because of ConfigureAwait(false), the continuation and ApplyStatus may run on a
                // thread-pool thread rather than the caller's context.
                AgtLicenseStatus status = await this.licenseService.LoadStatusAsync().ConfigureAwait(false);
                this.ApplyStatus(status);
            }
            catch (Exception exception)
            {
                // A failed load leaves Status and the detail texts as they were; only the info and
                // status messages change.
                this.ApplyException(exception, LocalizedStrings.Get("License.Info.Title.Warning", "Warning"));
            }
        }).ConfigureAwait(false);
    }

    public async Task RegisterAsync()
    {
        await this.RunWithBusyStateAsync(async () =>
        {
            try
            {
                // SerialInput is passed as typed; this class does no trimming or validation beyond
                // CanRegister's whitespace check.
                AgtLicenseStatus status = await this.licenseService.ActivateAsync(this.SerialInput).ConfigureAwait(false);
                this.ApplyStatus(status, LocalizedStrings.Get("License.Info.Title.Success", "Success"), LocalizedStrings.Get("License.Status.Registered", "Registration completed."), InfoBarSeverity.Success);
            }
            catch (Exception exception)
            {
                this.ApplyException(exception, LocalizedStrings.Get("License.Info.Title.Warning", "Warning"));
            }
        }).ConfigureAwait(false);
    }

    public async Task UnregisterAsync()
    {
        await this.RunWithBusyStateAsync(async () =>
        {
            try
            {
                AgtLicenseStatus status = await this.licenseService.DeactivateAsync().ConfigureAwait(false);
                // The input is cleared only after a successful deactivation; on an exception it
                // keeps its text.
                this.SerialInput = string.Empty;
                this.ApplyStatus(status, LocalizedStrings.Get("License.Info.Title.Success", "Success"), LocalizedStrings.Get("License.Status.Unregistered", "Unregistration completed."), InfoBarSeverity.Success);
            }
            catch (Exception exception)
            {
                this.ApplyException(exception, LocalizedStrings.Get("License.Info.Title.Warning", "Warning"));
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// IsBusy stays true for the whole awaited action, which turns all three Can* properties false.
    /// The finally block resets it even if the action throws.
    /// </summary>
    private async Task RunWithBusyStateAsync(Func<Task> action)
    {
        this.IsBusy = true;
        try
        {
            await action().ConfigureAwait(false);
        }
        finally
        {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// The optional arguments override the status-derived title, message and severity, which is how
    /// register and unregister show their success text instead of the mode text.
    /// </summary>
    private void ApplyStatus(
        AgtLicenseStatus status,
        string? infoTitle = null,
        string? infoMessage = null,
        InfoBarSeverity? infoSeverity = null)
    {
        this.Status = status;
        this.MachineId = string.IsNullOrWhiteSpace(status.MachineId) ? "-" : status.MachineId;
        this.LicenseFilePath = string.IsNullOrWhiteSpace(status.LicenseFilePath) ? AgtLicenseConstants.LicenseFilePath : status.LicenseFilePath;
        this.SerialText = FormatSerial(status.Serial);
        this.TrialText = FormatTrial(status);
        this.ExpiryText = FormatExpiry(status);
        this.TimeSourceText = FormatTimeSource(status.TimeSource);
        this.ModeText = FormatMode(status);
        // StatusMessage is set before InfoMessage because InfoMessage falls back to it.
        this.StatusMessage = infoMessage ?? FormatStatus(status);
        this.InfoTitle = infoTitle ?? LocalizedStrings.Get("License.Info.Title.Ready", "License");
        // With no explicit message, a blocked status shows the service's own message in the info
        // bar, while other modes reuse the mode text.
        this.InfoMessage = infoMessage ?? (status.IsBlocked ? status.Message : this.StatusMessage);
        this.InfoSeverity = infoSeverity ?? FormatSeverity(status);
    }

    /// <summary>
    /// Only the message fields and severity change, so the page keeps showing the last good status
    /// details next to the error.
    /// </summary>
    private void ApplyException(Exception exception, string title)
    {
        this.InfoTitle = title;
        this.InfoMessage = exception.Message;
        this.StatusMessage = exception.Message;
        this.InfoSeverity = InfoBarSeverity.Error;
    }

    private static InfoBarSeverity FormatSeverity(AgtLicenseStatus status)
    {
        // Blocked is checked first, so a status that is both blocked and activated shows as an
        // error.
        if (status.IsBlocked)
        {
            return InfoBarSeverity.Error;
        }

        return status.IsActivated ? InfoBarSeverity.Success : InfoBarSeverity.Informational;
    }

    private static string FormatMode(AgtLicenseStatus status)
    {
        return status.Mode switch
        {
            AgtLicenseMode.Activated => LocalizedStrings.Get("License.Mode.Activated", "Registered"),
            AgtLicenseMode.Trial => LocalizedStrings.Get("License.Mode.Trial", "Trial"),
            AgtLicenseMode.Blocked => LocalizedStrings.Get("License.Mode.Blocked", "Blocked"),
            _ => LocalizedStrings.Get("License.Mode.Checking", "Checking")
        };
    }

    private static string FormatStatus(AgtLicenseStatus status)
    {
        return status.Mode switch
        {
            AgtLicenseMode.Activated => LocalizedStrings.Get("License.Status.Activated", "This device is registered."),
            AgtLicenseMode.Trial => LocalizedStrings.Get("License.Status.Trial", "Trial mode is active."),
            AgtLicenseMode.Blocked => status.Message,
            _ => LocalizedStrings.Get("License.Status.Checking", "Checking license status.")
        };
    }

    private static string FormatTrial(AgtLicenseStatus status)
    {
        // For example, a non-activated status with 5 trial days gives "5 day(s) remaining" from
        // the default template.
        return status.IsActivated
            ? LocalizedStrings.Get("License.Dynamic.NotApplicable", "Not applicable")
            : string.Format(LocalizedStrings.Get("License.Dynamic.TrialDaysRemaining", "{0} day(s) remaining"), status.TrialDaysRemaining);
    }

    private static string FormatExpiry(AgtLicenseStatus status)
    {
        if (!status.LicenseExpiresAt.HasValue)
        {
            return LocalizedStrings.Get("License.Dynamic.None", "None");
        }

        // A missing day count is treated as expired, and so is a negative one. Zero still counts
        // as remaining and gives "<date>, 0 day(s) remaining".
        if (!status.LicenseDaysRemaining.HasValue || status.LicenseDaysRemaining.Value < 0)
        {
            return string.Format(LocalizedStrings.Get("License.Dynamic.ExpiredOn", "Expired on {0}"), status.LicenseExpiresAt.Value.ToString("yyyy-MM-dd"));
        }

        return string.Format(
            LocalizedStrings.Get("License.Dynamic.LicenseDaysRemaining", "{0}, {1} day(s) remaining"),
            status.LicenseExpiresAt.Value.ToString("yyyy-MM-dd"),
            status.LicenseDaysRemaining.Value);
    }

    private static string FormatTimeSource(string timeSource)
    {
        // The comparison ignores case, so "Server" matches. Null or any other value falls through
        // to "None".
        if (string.Equals(timeSource, "server", StringComparison.OrdinalIgnoreCase))
        {
            return LocalizedStrings.Get("License.Dynamic.ServerTime", "Server time");
        }

        if (string.Equals(timeSource, "local", StringComparison.OrdinalIgnoreCase))
        {
            return LocalizedStrings.Get("License.Dynamic.LocalTime", "Local time");
        }

        return LocalizedStrings.Get("License.Dynamic.None", "None");
    }

    private static string FormatSerial(string? serial)
    {
        string normalized = AgtLicenseSerial.Normalize(serial);
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return LocalizedStrings.Get("License.Dynamic.NotRegistered", "Not registered");
        }

        // Serials of 12 or fewer characters are shown whole. A 16-character serial shows its first
        // 4 characters, "...", and its last 4.
        return normalized.Length <= 12
            ? normalized
            : string.Format(LocalizedStrings.Get("License.Dynamic.HiddenSerial", "{0}...{1}"), normalized[..4], normalized[^4..]);
    }
}
