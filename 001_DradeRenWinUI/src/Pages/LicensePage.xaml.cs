/*
 * Code-behind for a WinUI licence page that shows licence state from a view model and passes user
 * actions to it. The constructor copies view-model values into the controls. Load, refresh,
 * register and unregister each await a view-model task and then copy the values again, so the
 * controls show new state only after an action finishes. Typing in the serial box writes the text
 * back to the view model and updates which buttons are enabled. Buy and renew open a URI supplied
 * by the view model and report failures in the info bar.
 */
using DradeRen.Core.Licensing;
using DradeRen.WinUI.Localization;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;

namespace DradeRen.WinUI.Pages;

public sealed partial class LicensePage : Page
{
    /// <summary>
    /// This one instance is shared by every handler; all displayed state is read from it.
    /// </summary>
    private readonly LicensePageViewModel viewModel = new();

    public LicensePage()
    {
        InitializeComponent();
        // Fills the controls once at construction so they have values before the first refresh
        // completes.
        ApplyViewModel();
        Loaded += LicensePage_Loaded;
    }

    /// <summary>
    /// Each helper adds one to checks, so the thirteen calls below give checks = 13. The message
    /// joins failures with "; " and is null when every control passes.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        var failures = new List<string>();
        var checks = 0;

        Require("LicensePageTitleText", LicensePageTitleText, ref failures, ref checks);
        Require("LicensePageSubtitleText", LicensePageSubtitleText, ref failures, ref checks);
        Require("LicenseModeValueText", LicenseModeValueText, ref failures, ref checks);
        Require("LicenseStatusMessageText", LicenseStatusMessageText, ref failures, ref checks);
        Require("LicenseMachineIdText", LicenseMachineIdText, ref failures, ref checks);
        Require("LicenseFilePathText", LicenseFilePathText, ref failures, ref checks);
        RequireTextBox("LicenseSerialInputTextBox", LicenseSerialInputTextBox, ref failures, ref checks);
        RequireButton("LicenseRefreshButton", LicenseRefreshButton, ref failures, ref checks);
        RequireButton("LicenseRegisterButton", LicenseRegisterButton, ref failures, ref checks);
        RequireButton("LicenseUnregisterButton", LicenseUnregisterButton, ref failures, ref checks);
        RequireButton("LicenseBuyButton", LicenseBuyButton, ref failures, ref checks);
        RequireButton("LicenseRenewButton", LicenseRenewButton, ref failures, ref checks);
        RequireInfoBar("LicenseInfoBar", LicenseInfoBar, ref failures, ref checks);

        return new WinUISmokeSurfaceResult(
            failures.Count == 0,
            checks,
            failures.Count == 0 ? null : string.Join("; ", failures));
    }

    private async void LicensePage_Loaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing first means the automatic refresh runs only on the first Loaded event,
        // even if the page is loaded again later.
        Loaded -= LicensePage_Loaded;
        await RunActionAsync(() => viewModel.RefreshAsync()).ConfigureAwait(true);
    }

    private async void LicenseRefreshButton_Click(object sender, RoutedEventArgs e)
    {
        await RunActionAsync(() => viewModel.RefreshAsync()).ConfigureAwait(true);
    }

    private void LicenseSerialInputTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The command state is updated here without a full ApplyViewModel, so button enablement
        // follows the typed serial immediately.
        viewModel.SerialInput = LicenseSerialInputTextBox.Text;
        ApplyCommandState();
    }

    private async void LicenseRegisterButton_Click(object sender, RoutedEventArgs e)
    {
        await RunActionAsync(() => viewModel.RegisterAsync()).ConfigureAwait(true);
    }

    private async void LicenseUnregisterButton_Click(object sender, RoutedEventArgs e)
    {
        await RunActionAsync(() => viewModel.UnregisterAsync()).ConfigureAwait(true);
    }

    private async void LicenseBuyButton_Click(object sender, RoutedEventArgs e)
    {
        await OpenUriAsync(() => viewModel.PurchaseUri).ConfigureAwait(true);
    }

    private async void LicenseRenewButton_Click(object sender, RoutedEventArgs e)
    {
        await OpenUriAsync(() => viewModel.RenewalUri).ConfigureAwait(true);
    }

    private async System.Threading.Tasks.Task RunActionAsync(Func<System.Threading.Tasks.Task> action)
    {
        // ConfigureAwait(true) resumes on the UI thread, which ApplyViewModel needs because it
        // writes to controls.
        await action().ConfigureAwait(true);
        ApplyViewModel();
    }

    private async System.Threading.Tasks.Task OpenUriAsync(Func<Uri> readUri)
    {
        bool launched;
        // This default message is shown when LaunchUriAsync returns false.
        string failure = LocalizedStrings.Get("License.Status.OpenLinkFailed", "The link could not be opened.");
        try
        {
            // readUri runs inside the try, so an AgtLicenseException thrown while reading the view
            // model's URI is caught as well.
            launched = await Windows.System.Launcher.LaunchUriAsync(readUri()).AsTask().ConfigureAwait(true);
        }
        catch (AgtLicenseException exception)
        {
            // No licence server address is set: nothing is opened and the service's message is
            // shown instead.
            launched = false;
            failure = exception.Message;
        }

        // On a successful launch the info bar keeps its current content.
        if (!launched)
        {
            LicenseInfoBar.Severity = InfoBarSeverity.Warning;
            LicenseInfoBar.Title = LocalizedStrings.Get("License.Info.Title.Warning", "Warning");
            LicenseInfoBar.Message = failure;
        }
    }

    private void ApplyViewModel()
    {
        LicenseModeValueText.Text = viewModel.ModeText;
        LicenseStatusMessageText.Text = viewModel.StatusMessage;
        LicenseMachineIdText.Text = viewModel.MachineId;
        LicenseFilePathText.Text = viewModel.LicenseFilePath;
        LicenseSerialValueText.Text = viewModel.SerialText;
        LicenseTrialValueText.Text = viewModel.TrialText;
        LicenseExpiryValueText.Text = viewModel.ExpiryText;
        LicenseTimeSourceValueText.Text = viewModel.TimeSourceText;
        LicenseInfoBar.Severity = viewModel.InfoSeverity;
        LicenseInfoBar.Title = viewModel.InfoTitle;
        LicenseInfoBar.Message = viewModel.InfoMessage;
        // The box is written only when its text differs under ordinal comparison, so an unchanged
        // serial is not reassigned while the user is typing.
        if (!string.Equals(LicenseSerialInputTextBox.Text, viewModel.SerialInput, StringComparison.Ordinal))
        {
            LicenseSerialInputTextBox.Text = viewModel.SerialInput;
        }

        // The buttons are re-evaluated last, after the view-model values have been copied into the
        // controls.
        ApplyCommandState();
    }

    private void ApplyCommandState()
    {
        // Refresh and Buy depend only on IsBusy; the other buttons use the view model's own Can
        // flags.
        LicenseRefreshButton.IsEnabled = !viewModel.IsBusy;
        LicenseRegisterButton.IsEnabled = viewModel.CanRegister;
        LicenseUnregisterButton.IsEnabled = viewModel.CanUnregister;
        LicenseBuyButton.IsEnabled = !viewModel.IsBusy;
        LicenseRenewButton.IsEnabled = viewModel.CanRenew;
    }

    /// <summary>
    /// Counts one check and fails when the TextBlock's text is null, empty or whitespace.
    /// </summary>
    private static void Require(string name, TextBlock textBlock, ref List<string> failures, ref int checks)
    {
        checks++;
        if (string.IsNullOrWhiteSpace(textBlock.Text))
        {
            failures.Add(name + " is empty.");
        }
    }

    private static void RequireTextBox(string name, TextBox textBox, ref List<string> failures, ref int checks)
    {
        checks++;
        // A text box passes on its placeholder alone, so an empty input box is still counted as
        // ready.
        if (string.IsNullOrWhiteSpace(textBox.PlaceholderText))
        {
            failures.Add(name + " placeholder is empty.");
        }
    }

    private static void RequireButton(string name, Button button, ref List<string> failures, ref int checks)
    {
        checks++;
        // Only null content fails this check; content that is an empty string still passes.
        if (button.Content is null)
        {
            failures.Add(name + " content is empty.");
        }
    }

    private static void RequireInfoBar(string name, InfoBar infoBar, ref List<string> failures, ref int checks)
    {
        checks++;
        // The bar must be open and must have a non-blank title and message, so a closed bar fails
        // even if its text is set.
        if (!infoBar.IsOpen || string.IsNullOrWhiteSpace(infoBar.Title) || string.IsNullOrWhiteSpace(infoBar.Message))
        {
            failures.Add(name + " is not ready.");
        }
    }
}
