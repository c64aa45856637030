/*
 * Drives an editor page that loads sample 1 to 5, draws its image slots, proposes in-memory edits
 * to one slot and gathers Core evidence about saving them, while the save request it sends always
 * asks for no write. Each step stores its result in a current* field that feeds the next: proposed
 * bytes give the save preview and parity evidence, which gate the dry run and the temp rehearsal.
 * All of these then feed production enablement, the five approval boxes and the safety summary.
 * Any upstream change nulls the downstream fields and re-runs
 * UpdateProductionSaveEnablementEvidence. Suppress flags stop programmatic control updates from
 * re-entering the load, reset or approval handlers.
 */
using System.Globalization;
using System.Text;
using DradeRen.Core.DREdit;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Runtime.InteropServices.WindowsRuntime;

namespace DradeRen.WinUI.Pages;

public sealed partial class DREditPage : Page
{
    /// <summary>
    /// Loads a sample and returns, in one result, its evidence, save preview, proposed bytes,
    /// representative report, InfoBar values and formatted summaries. LoadSampleEvidence copies
    /// that result into the fields and controls below.
    /// </summary>
    private readonly DREditPageViewModel viewModel = new();
    /// <summary>
    /// One evidence service instance is shared by every service built in the constructor. It is
    /// also used directly to re-parse proposed bytes for the preview image, so all sample parsing
    /// on this page goes through it.
    /// </summary>
    private readonly IDREditSampleEvidenceService evidenceService = new DREditSampleEvidenceService();
    private readonly IDREditImageImportService imageImportService = new DREditImageImportService();
    private readonly IDREditProductionSaveEnablementService productionSaveEnablementService = new DREditProductionSaveEnablementService();
    private readonly IDREditSaveCutoverApprovalUiStateService saveCutoverApprovalUiStateService = new DREditSaveCutoverApprovalUiStateService();
    /// <summary>
    /// These five are assigned in the constructor rather than inline because they take
    /// evidenceService or savePreviewService, and a C# field initializer cannot read another
    /// instance field.
    /// </summary>
    private readonly IDREditSavePreviewService savePreviewService;
    private readonly IDREditControlledSaveService controlledSaveService;
    private readonly IDREditSlotMutationService slotMutationService;
    private readonly IDREditMutationParityEvidenceService mutationParityEvidenceService;
    private readonly IDREditTestOnlyRehearsalService testOnlyRehearsalService;
    private readonly IDREditWinUiSafetyStateService winUiSafetyStateService = new DREditWinUiSafetyStateService();
    /// <summary>
    /// Set while PopulatePreviewSlots replaces the slot list, so the selection event raised by that
    /// replacement does not call ResetMutationToSource or redraw twice.
    /// </summary>
    private bool suppressPreviewSelectionChanged;
    /// <summary>
    /// True only inside SetCutoverApprovalCheckBoxes. While it is set,
    /// CutoverApprovalControl_Changed ignores the Checked and Unchecked events raised by the page's
    /// own IsChecked writes.
    /// </summary>
    private bool suppressCutoverApprovalControlChanged;
    /// <summary>
    /// The five cutover flags mirror the approval checkboxes and are what the approval service
    /// receives. ResetSaveCutoverApprovalState clears them together;
    /// UpdateSaveCutoverApprovalControls clears each one whose box the service disables.
    /// </summary>
    private bool cutoverEvidenceIdsReviewed;
    private bool cutoverBackupPathReviewed;
    private bool cutoverRestorePreviewReviewed;
    private bool cutoverSampleAllowlisted;
    private bool cutoverOperatorConfirmed;
    /// <summary>
    /// Starts true so that setting SelectedIndex in the constructor does not trigger a load. The
    /// constructor clears it and then loads once itself.
    /// </summary>
    private bool suppressSampleSelectionChanged = true;
    /// <summary>
    /// Evidence of the loaded sample. Its SourceBytes are the baseline that proposed bytes are
    /// compared with, and ResetMutationToSource copies them back into currentProposedBytes.
    /// </summary>
    private DREditSampleEvidence? currentEvidence;
    /// <summary>
    /// Comes from the load result, then is rebuilt from currentProposedBytes after each successful
    /// mutation and each reset to the source bytes.
    /// </summary>
    private DREditSavePreview? currentSavePreview;
    /// <summary>
    /// The last mutation result, kept even when that mutation failed. It is null after a load or a
    /// reset, which FormatControlledSaveReady reports as loaded sample bytes.
    /// </summary>
    private DREditSlotMutationResult? currentMutation;
    /// <summary>
    /// The bytes a dry run or rehearsal would use. Starts empty, is never null, and equals the
    /// loaded source after a load or reset. The rehearsal button needs these to differ from
    /// SourceBytes.
    /// </summary>
    private byte[] currentProposedBytes = [];
    /// <summary>
    /// Downstream evidence: parity, dry-run and rehearsal results are set to null whenever the
    /// bytes or confirmation text they were captured for change, before enablement is evaluated
    /// again.
    /// </summary>
    private DREditMutationParityEvidence? currentMutationParityEvidence;
    /// <summary>
    /// Set only by a sample load; mutations, dry runs and rehearsals leave it as it is.
    /// </summary>
    private DREditRepresentativeSampleParityReport? currentRepresentativeSampleReport;
    private DREditProductionSaveEnablementEvidence? currentProductionSaveEnablementEvidence;
    private DREditControlledSaveResult? currentDryRunSaveResult;
    private DREditTestOnlyRehearsalEvidence? currentTestOnlyRehearsalEvidence;
    /// <summary>
    /// The last safety state computed in UpdateSaveCutoverApprovalEvidence. RunSmokeSurfaceCheck
    /// reads it, and it stays null until a pass runs while SaveCutoverApprovalSummaryText exists.
    /// </summary>
    private DREditWinUiSafetyState? currentWinUiSafetyState;

    /// <summary>
    /// Builds the dependent services, creates the controls, and then selects the first sample while
    /// loads are still suppressed. The result is a single load, at the end.
    /// </summary>
    public DREditPage()
    {
        savePreviewService = new DREditSavePreviewService(evidenceService);
        controlledSaveService = new DREditControlledSaveService(evidenceService, savePreviewService);
        testOnlyRehearsalService = new DREditTestOnlyRehearsalService(evidenceService);
        slotMutationService = new DREditSlotMutationService(evidenceService);
        mutationParityEvidenceService = new DREditMutationParityEvidenceService(evidenceService);
        // InitializeComponent must run before any named control is touched; the next line relies
        // on SampleIndexComboBox having been created.
        InitializeComponent();
        SampleIndexComboBox.SelectedIndex = 0;
        suppressSampleSelectionChanged = false;
        LoadSampleEvidence();
    }

    /// <summary>
    /// Reloads the selected sample. Any proposed bytes, parity, dry-run and rehearsal evidence and
    /// all approvals are discarded.
    /// </summary>
    private void RefreshEvidenceButton_Click(object sender, RoutedEventArgs e)
    {
        LoadSampleEvidence();
    }

    /// <summary>
    /// Ignored during construction. After that, each sample choice reloads the whole page state.
    /// </summary>
    private void SampleIndexComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!suppressSampleSelectionChanged)
        {
            LoadSampleEvidence();
        }
    }

    /// <summary>
    /// The proposal and its parity evidence were prepared for the previously selected slot. So the
    /// new slot is drawn from the loaded bytes, and the proposal goes back to the source bytes.
    /// </summary>
    private void PreviewSlotComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!suppressPreviewSelectionChanged)
        {
            UpdateBitmapPreview();
            ResetMutationToSource("Selected preview slot changed. Proposed bytes returned to the loaded sample bytes.");
        }
    }

    /// <summary>
    /// Replaces all page state with a fresh load of the selected sample. Proposed bytes become the
    /// loaded bytes; mutation, parity, dry-run and rehearsal evidence are dropped; approvals are
    /// reset before the enablement chain is evaluated again.
    /// </summary>
    private void LoadSampleEvidence()
    {
        var loadResult = viewModel.LoadSampleEvidence(GetSelectedSampleIndex());
        var evidence = loadResult.Evidence;
        var savePreview = loadResult.SavePreview;
        currentEvidence = evidence;
        currentSavePreview = savePreview;
        currentMutation = null;
        // ToArray gives the page its own array, separate from the list in the load result.
        currentProposedBytes = loadResult.ProposedBytes.ToArray();
        currentMutationParityEvidence = null;
        currentRepresentativeSampleReport = loadResult.RepresentativeSampleReport;
        currentDryRunSaveResult = null;
        currentTestOnlyRehearsalEvidence = null;
        ResetSaveCutoverApprovalState();
        DREditInfoBar.Severity = loadResult.InfoBarSeverity;
        DREditInfoBar.Title = loadResult.InfoBarTitle;
        DREditInfoBar.Message = loadResult.InfoBarMessage;
        SampleEvidenceSummaryText.Text = loadResult.SampleEvidenceSummary;
        LegacyComparisonSummaryText.Text = loadResult.LegacyComparisonSummary;
        // This first mutation summary has no slot because the preview slot list still belongs to
        // the previous sample. It is rewritten below, once PopulatePreviewSlots has picked a slot
        // from the new sample.
        MutationSummaryText.Text = FormatMutationReady(evidence, null);
        SavePreviewSummaryText.Text = loadResult.SavePreviewSummary;
        MutationParitySummaryText.Text = FormatMutationParityReady(savePreview, currentMutationParityEvidence);
        ControlledSaveSummaryText.Text = FormatControlledSaveReady(savePreview, currentMutation, currentMutationParityEvidence);
        TestOnlyRehearsalSummaryText.Text = FormatTestOnlyRehearsalReady(
            savePreview,
            currentMutation,
            currentMutationParityEvidence,
            currentEvidence,
            currentProposedBytes);
        // Runs before the slot list is rebuilt. Enablement and approval depend only on evidence
        // and byte state, not on which slot is chosen.
        UpdateProductionSaveEnablementEvidence();
        SampleSlotsText.Text = loadResult.SampleSlotsSummary;
        // Choosing the first slot here does not reset the proposal, because PopulatePreviewSlots
        // suppresses the preview selection handler while it sets the selection.
        PopulatePreviewSlots(evidence);
        MutationSummaryText.Text = FormatMutationReady(evidence, GetSelectedPreviewSlot()?.Slot);
        // The three command states are refreshed last, so each reads the fields and the slot
        // selection set above.
        UpdateControlledSaveCommandState();
        UpdateTestOnlyRehearsalCommandState();
        UpdateMutationCommandState();
    }

    /// <summary>
    /// Any edit to the confirmation phrase drops the dry-run result captured with the earlier text.
    /// It also drops the rehearsal evidence and approvals, then enablement is re-evaluated without
    /// them.
    /// </summary>
    private void SaveConfirmationTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        currentDryRunSaveResult = null;
        ClearTestOnlyRehearsalEvidence();
        UpdateProductionSaveEnablementEvidence();
        UpdateControlledSaveCommandState();
    }

    /// <summary>
    /// Checking or unchecking the write box only re-runs UpdateControlledSaveCommandState. That
    /// method forces the box back to unchecked and disabled.
    /// </summary>
    private void ExecuteWriteCheckBox_Checked(object sender, RoutedEventArgs e)
    {
        UpdateControlledSaveCommandState();
    }

    private void ExecuteWriteCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        UpdateControlledSaveCommandState();
    }

    /// <summary>
    /// Captures a no-write dry run of the current proposed bytes with the typed confirmation
    /// phrase. The request always passes executeWrite: false, whatever the checkbox shows.
    /// </summary>
    private void ControlledSaveButton_Click(object sender, RoutedEventArgs e)
    {
        if (currentEvidence is null || currentSavePreview is null)
        {
            // Without loaded evidence nothing is sent to the save service. Stale dry-run and
            // rehearsal evidence are dropped so that enablement cannot count them.
            ControlledSaveSummaryText.Text = "DREdit controlled save is unavailable until sample evidence is loaded.";
            currentDryRunSaveResult = null;
            ClearTestOnlyRehearsalEvidence();
            UpdateProductionSaveEnablementEvidence();
            return;
        }

        // Cleared before the call, so the control matches the executeWrite: false request below.
        ExecuteWriteCheckBox.IsChecked = false;
        var result = controlledSaveService.Save(new DREditControlledSaveRequest(
            currentEvidence,
            currentProposedBytes,
            SaveConfirmationTextBox.Text,
            executeWrite: false));
        currentDryRunSaveResult = result;
        // A new dry-run result resets all five approvals, so approvals given for earlier evidence
        // do not carry over to this one.
        ResetSaveCutoverApprovalState();
        ControlledSaveSummaryText.Text = FormatControlledSaveResult(result);
        UpdateProductionSaveEnablementEvidence();
        // A success shows Success; a stop with the dry-run or no-changes reason shows
        // Informational; any other stop shows Warning. The title reports captured dry-run evidence
        // only when IsControlledSaveDryRunEvidence finds nothing was written.
        DREditInfoBar.Severity = ResolveControlledSaveSeverity(result);
        DREditInfoBar.Title = IsControlledSaveDryRunEvidence(result)
            ? "DREdit dry-run evidence captured"
            : "DREdit controlled save stopped";
        DREditInfoBar.Message = result.Message;
    }

    /// <summary>
    /// Hands the evidence, proposed bytes and a temp root to the rehearsal service and stores what
    /// it returns. The enablement evaluation then receives the rehearsal's controlled save and
    /// rollback results.
    /// </summary>
    private void TestOnlyRehearsalButton_Click(object sender, RoutedEventArgs e)
    {
        if (currentEvidence is null || currentSavePreview is null)
        {
            currentTestOnlyRehearsalEvidence = null;
            TestOnlyRehearsalSummaryText.Text = "DREdit test-only rehearsal is unavailable until sample evidence is loaded.";
            UpdateProductionSaveEnablementEvidence();
            UpdateTestOnlyRehearsalCommandState();
            return;
        }

        // The root is Path.GetTempPath() plus two fixed folder names. The service gets this root
        // alongside the evidence and the proposed bytes.
        var rootPath = Path.Combine(
            Path.GetTempPath(),
            "DradeRen.WinUI",
            "DREditTestOnlyRehearsal");
        var result = testOnlyRehearsalService.Run(new DREditTestOnlyRehearsalRequest(
            currentEvidence,
            currentProposedBytes,
            rootPath));
        currentTestOnlyRehearsalEvidence = result;
        // Approvals are reset here, as after a dry run, so the operator reviews against the new
        // rehearsal evidence.
        ResetSaveCutoverApprovalState();
        TestOnlyRehearsalSummaryText.Text = FormatTestOnlyRehearsalEvidence(result);
        UpdateProductionSaveEnablementEvidence();
        UpdateTestOnlyRehearsalCommandState();
        DREditInfoBar.Severity = result.IsSuccess
            ? InfoBarSeverity.Success
            : InfoBarSeverity.Warning;
        DREditInfoBar.Title = result.IsSuccess
            ? "DREdit test-only rehearsal captured"
            : "DREdit test-only rehearsal stopped";
        DREditInfoBar.Message = result.Message;
    }

    /// <summary>
    /// Invert needs no colour, so red, green and blue keep their zero defaults.
    /// </summary>
    private void ProposeInvertButton_Click(object sender, RoutedEventArgs e)
    {
        ProposeSlotMutation(DREditSlotMutationOperation.InvertRgb);
    }

    /// <summary>
    /// Each fill button passes one fixed colour as red, green and blue bytes: 0,0,0 for black,
    /// 255,255,255 for white, and the three bytes shown for blue.
    /// </summary>
    private void FillBlackButton_Click(object sender, RoutedEventArgs e)
    {
        ProposeSlotMutation(DREditSlotMutationOperation.FillRgb, 0, 0, 0);
    }

    private void FillWhiteButton_Click(object sender, RoutedEventArgs e)
    {
        ProposeSlotMutation(DREditSlotMutationOperation.FillRgb, 255, 255, 255);
    }

    private void FillBlueButton_Click(object sender, RoutedEventArgs e)
    {
        ProposeSlotMutation(DREditSlotMutationOperation.FillRgb, 0x00, 0x78, 0xD4);
    }

    /// <summary>
    /// Parses the hex text into raw bytes and proposes an ImportRgb mutation on the selected slot.
    /// The bytes are described with that slot's own width and height.
    /// </summary>
    private void ImportRgbButton_Click(object sender, RoutedEventArgs e)
    {
        if (!TryParseRgbHex(ImportRgbHexTextBox.Text, out var importRgbBytes, out var parseMessage))
        {
            // On a parse error the previous proposed bytes stay as they were. Parity, dry-run and
            // rehearsal evidence are dropped, and enablement is re-evaluated without them.
            MutationSummaryText.Text = parseMessage;
            currentMutationParityEvidence = null;
            currentDryRunSaveResult = null;
            ClearTestOnlyRehearsalEvidence();
            MutationParitySummaryText.Text = FormatMutationParityReady(currentSavePreview, currentMutationParityEvidence);
            UpdateProductionSaveEnablementEvidence();
            DREditInfoBar.Severity = InfoBarSeverity.Warning;
            DREditInfoBar.Title = "DREdit import stopped";
            DREditInfoBar.Message = parseMessage;
            return;
        }

        // A slot is needed here for its width and height, before ProposeSlotMutation runs its own
        // slot check.
        var selectedPreviewSlot = GetSelectedPreviewSlot();
        if (selectedPreviewSlot is null)
        {
            MutationSummaryText.Text = "Select an image slot before importing RGB bytes.";
            currentMutationParityEvidence = null;
            currentDryRunSaveResult = null;
            ClearTestOnlyRehearsalEvidence();
            MutationParitySummaryText.Text = FormatMutationParityReady(currentSavePreview, currentMutationParityEvidence);
            UpdateProductionSaveEnablementEvidence();
            return;
        }

        ProposeSlotMutation(
            DREditSlotMutationOperation.ImportRgb,
            importRgbBytes: importRgbBytes,
            importWidth: selectedPreviewSlot.Slot.Width,
            importHeight: selectedPreviewSlot.Slot.Height);
    }

    /// <summary>
    /// Declared async void because it is an event handler. Each await resumes on the UI thread's
    /// context, so control updates after an await are made from that thread.
    /// </summary>
    private async void ImportImageButton_Click(object sender, RoutedEventArgs e)
    {
        // Only .bmp files are offered, matching the ParseBmp call below.
        var picker = new Windows.Storage.Pickers.FileOpenPicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary,
            FileTypeFilter = { ".bmp" }
        };
        // A desktop WinUI picker must be tied to a window handle before PickSingleFileAsync; the
        // handle used here is App.MainWindow's.
        WinRT.Interop.InitializeWithWindow.Initialize(
            picker,
            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));

        var file = await picker.PickSingleFileAsync();
        // A null file means the picker was cancelled. Evidence is cleared, but the proposed bytes
        // stay as they were.
        if (file is null)
        {
            MutationSummaryText.Text = "BMP import cancelled. No image bytes were changed.";
            currentMutationParityEvidence = null;
            currentDryRunSaveResult = null;
            ClearTestOnlyRehearsalEvidence();
            MutationParitySummaryText.Text = FormatMutationParityReady(currentSavePreview, currentMutationParityEvidence);
            UpdateProductionSaveEnablementEvidence();
            return;
        }

        DREditImageImportResult importResult;
        try
        {
            // The whole file is copied into memory, so ParseBmp gets one byte array together with
            // the file's path.
            using var stream = await file.OpenStreamForReadAsync();
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);
            importResult = imageImportService.ParseBmp(memory.ToArray(), file.Path);
        }
        catch (Exception ex)
        {
            MutationSummaryText.Text = $"BMP import stopped: {ex.Message}";
            currentMutationParityEvidence = null;
            currentDryRunSaveResult = null;
            ClearTestOnlyRehearsalEvidence();
            MutationParitySummaryText.Text = FormatMutationParityReady(currentSavePreview, currentMutationParityEvidence);
            UpdateProductionSaveEnablementEvidence();
            DREditInfoBar.Severity = InfoBarSeverity.Error;
            DREditInfoBar.Title = "DREdit import stopped";
            DREditInfoBar.Message = ex.Message;
            return;
        }

        // ProposeSlotMutation below replaces this import summary and InfoBar. When no slot is
        // selected, only the summary is replaced, by the selection message.
        MutationSummaryText.Text = FormatImageImportResult(importResult);
        ControlledSaveSummaryText.Text = FormatControlledSaveReady(
            currentSavePreview,
            currentMutation,
            currentMutationParityEvidence);
        DREditInfoBar.Severity = importResult.IsSuccess
            ? InfoBarSeverity.Informational
            : InfoBarSeverity.Warning;
        DREditInfoBar.Title = importResult.IsSuccess
            ? "DREdit image import ready"
            : "DREdit image import stopped";
        DREditInfoBar.Message = importResult.Message;

        // The slot is read after the awaits, so it is the slot selected when the file finished
        // loading, not when the picker opened.
        var selectedPreviewSlot = GetSelectedPreviewSlot();
        if (selectedPreviewSlot is null)
        {
            MutationSummaryText.Text = "Select an image slot before importing RGB bytes.";
            return;
        }

        // Decoded BMP bytes keep the BMP's own width and height, so the mutation service refuses
        // an image whose shape differs from the selected slot.
        ProposeSlotMutation(
            DREditSlotMutationOperation.ImportRgb,
            importRgbBytes: importResult.RgbBytes.ToArray(),
            importWidth: importResult.Width,
            importHeight: importResult.Height);
    }

    /// <summary>
    /// Asks the mutation service to change one slot. On success its output becomes the current
    /// proposal, with a new save preview, parity comparison, summaries and preview image. Red,
    /// green and blue are the fill colour; the import arguments carry the RGB bytes and their
    /// shape. The request is built from currentEvidence, not from currentProposedBytes.
    /// </summary>
    private void ProposeSlotMutation(
        DREditSlotMutationOperation operation,
        byte red = 0,
        byte green = 0,
        byte blue = 0,
        byte[]? importRgbBytes = null,
        int importWidth = 0,
        int importHeight = 0)
    {
        // With no loaded sample nothing can be targeted. Downstream evidence is cleared as on
        // every other stopped path.
        if (currentEvidence is null)
        {
            MutationSummaryText.Text = "DREdit slot mutation is unavailable until sample evidence is loaded.";
            currentMutationParityEvidence = null;
            currentDryRunSaveResult = null;
            ClearTestOnlyRehearsalEvidence();
            MutationParitySummaryText.Text = FormatMutationParityReady(currentSavePreview, currentMutationParityEvidence);
            UpdateProductionSaveEnablementEvidence();
            return;
        }

        var selectedPreviewSlot = GetSelectedPreviewSlot();
        if (selectedPreviewSlot is null)
        {
            MutationSummaryText.Text = "Select an image slot before preparing a DREdit mutation.";
            currentMutationParityEvidence = null;
            currentDryRunSaveResult = null;
            ClearTestOnlyRehearsalEvidence();
            MutationParitySummaryText.Text = FormatMutationParityReady(currentSavePreview, currentMutationParityEvidence);
            UpdateProductionSaveEnablementEvidence();
            return;
        }

        // The slot is identified by GroupId and SlotId together, the same pair
        // UpdateBitmapPreviewFromProposedBytes uses to find it again in the proposed bytes.
        var result = slotMutationService.Mutate(new DREditSlotMutationRequest(
            currentEvidence,
            selectedPreviewSlot.Slot.GroupId,
            selectedPreviewSlot.Slot.SlotId,
            operation,
            red,
            green,
            blue,
            importRgbBytes,
            importWidth,
            importHeight));
        // Downstream evidence is dropped before the branch, so neither outcome keeps a dry run or
        // rehearsal captured for older bytes.
        currentMutation = result;
        currentMutationParityEvidence = null;
        currentDryRunSaveResult = null;
        ClearTestOnlyRehearsalEvidence();
        // On failure, currentProposedBytes and currentSavePreview keep their previous values while
        // currentMutation holds the failed result. The rehearsal button therefore stays disabled.
        if (result.IsSuccess)
        {
            currentProposedBytes = result.ProposedBytes.ToArray();
            currentSavePreview = savePreviewService.BuildPreview(currentEvidence, currentProposedBytes);
            // Parity is computed from the new mutation, preview and bytes together. This is the
            // only place currentMutationParityEvidence receives a non-null value.
            currentMutationParityEvidence = mutationParityEvidenceService.Compare(
                currentEvidence,
                currentMutation,
                currentSavePreview,
                currentProposedBytes);
            SavePreviewSummaryText.Text = FormatSavePreview(currentSavePreview);
            MutationParitySummaryText.Text = FormatMutationParityEvidence(currentMutationParityEvidence);
            ControlledSaveSummaryText.Text = FormatControlledSaveReady(
                currentSavePreview,
                currentMutation,
                currentMutationParityEvidence);
            // The preview redraws from the proposed bytes only on success. After a failure the
            // image still shows what it showed before.
            UpdateBitmapPreviewFromProposedBytes(selectedPreviewSlot.Slot);
        }
        else
        {
            MutationParitySummaryText.Text = FormatMutationParityReady(currentSavePreview, currentMutationParityEvidence);
        }
        ClearTestOnlyRehearsalEvidence();
        // Enablement is re-evaluated after both branches, so it sees either the new parity
        // evidence or its absence.
        UpdateProductionSaveEnablementEvidence();
        MutationSummaryText.Text = FormatMutationResult(result);
        // There are three outcomes. A failed mutation gives Warning, 'mutation stopped' and the
        // mutation message. A success whose parity passes gives Success and 'proposed bytes
        // ready'. A success whose parity fails gives Warning, 'needs review' and the parity
        // message.
        var hasMutationParityWarning = result.IsSuccess && currentMutationParityEvidence?.IsSuccess is false;
        DREditInfoBar.Severity = result.IsSuccess && !hasMutationParityWarning
            ? InfoBarSeverity.Success
            : InfoBarSeverity.Warning;
        DREditInfoBar.Title = result.IsSuccess
            ? hasMutationParityWarning
                ? "DREdit parity evidence needs review"
                : "DREdit proposed bytes ready"
            : "DREdit mutation stopped";
        DREditInfoBar.Message = hasMutationParityWarning && currentMutationParityEvidence is not null
            ? currentMutationParityEvidence.Message
            : result.Message;
        // Only the save button is refreshed here; the rehearsal button was already refreshed
        // through ClearTestOnlyRehearsalEvidence.
        UpdateControlledSaveCommandState();
    }

    /// <summary>
    /// Keeps the execute-write box unchecked and disabled on every call. Enables the dry-run button
    /// only when both the evidence and the save preview report success. A named control that is
    /// still null is skipped.
    /// </summary>
    private void UpdateControlledSaveCommandState()
    {
        if (ExecuteWriteCheckBox is not null)
        {
            // Setting IsChecked to false raises Unchecked if the box was checked, and that calls
            // back into this method once. The second pass changes nothing, so no further event
            // follows.
            ExecuteWriteCheckBox.IsChecked = false;
            ExecuteWriteCheckBox.IsEnabled = false;
        }

        if (ControlledSaveButton is not null)
        {
            ControlledSaveButton.IsEnabled = currentEvidence?.IsSuccess == true
                && currentSavePreview?.IsSuccess == true;
        }
    }

    /// <summary>
    /// Drops the rehearsal and approvals, rewrites the rehearsal summary from the current fields
    /// and refreshes the rehearsal button. The summary reads currentMutation and parity as they
    /// stand at call time, so callers that drop those set them to null first.
    /// </summary>
    private void ClearTestOnlyRehearsalEvidence()
    {
        currentTestOnlyRehearsalEvidence = null;
        ResetSaveCutoverApprovalState();
        if (TestOnlyRehearsalSummaryText is not null)
        {
            TestOnlyRehearsalSummaryText.Text = FormatTestOnlyRehearsalReady(
                currentSavePreview,
                currentMutation,
                currentMutationParityEvidence,
                currentEvidence,
                currentProposedBytes);
        }

        UpdateTestOnlyRehearsalCommandState();
    }

    /// <summary>
    /// Enables the rehearsal only when evidence, save preview, mutation and parity all succeeded
    /// and the proposed bytes differ from the source. Right after a load, the proposed bytes equal
    /// SourceBytes, so the button stays off. A fill that leaves every byte as it was also leaves it
    /// off.
    /// </summary>
    private void UpdateTestOnlyRehearsalCommandState()
    {
        if (TestOnlyRehearsalButton is null)
        {
            return;
        }

        // SequenceEqual compares every byte, so an edit that puts the slot back to its original
        // values counts as no change.
        var hasProposedBytes = currentEvidence?.SourceBytes is not null
            && currentProposedBytes.Length > 0
            && !currentEvidence.SourceBytes.SequenceEqual(currentProposedBytes);
        TestOnlyRehearsalButton.IsEnabled = currentEvidence?.IsSuccess == true
            && currentSavePreview?.IsSuccess == true
            && currentMutation?.IsSuccess == true
            && currentMutationParityEvidence?.IsSuccess == true
            && hasProposedBytes;
    }

    /// <summary>
    /// All six edit buttons share one condition: the loaded evidence succeeded, and the selected
    /// slot has an image with a positive RGB byte count. With no slot selected the condition is
    /// false.
    /// </summary>
    private void UpdateMutationCommandState()
    {
        var selectedPreviewSlot = GetSelectedPreviewSlot();
        var enabled = currentEvidence?.IsSuccess == true
            && selectedPreviewSlot?.Slot.HasImage == true
            && selectedPreviewSlot.Slot.RgbByteCount > 0;
        ProposeInvertButton.IsEnabled = enabled;
        FillBlackButton.IsEnabled = enabled;
        FillWhiteButton.IsEnabled = enabled;
        FillBlueButton.IsEnabled = enabled;
        ImportRgbButton.IsEnabled = enabled;
        ImportImageButton.IsEnabled = enabled;
    }

    /// <summary>
    /// Handles a user toggle of an approval box. It copies every box into the flags, then
    /// re-evaluates approval against the latest enablement evidence; that evaluation may disable
    /// boxes and clear their flags.
    /// </summary>
    private void CutoverApprovalControl_Changed(object sender, RoutedEventArgs e)
    {
        if (suppressCutoverApprovalControlChanged)
        {
            return;
        }

        ReadSaveCutoverApprovalStateFromControls();
        UpdateSaveCutoverApprovalEvidence(currentProductionSaveEnablementEvidence);
    }

    /// <summary>
    /// Clears all five approvals and disables every box. The boxes are re-enabled only when
    /// UpdateSaveCutoverApprovalEvidence later applies the approval service's state.
    /// </summary>
    private void ResetSaveCutoverApprovalState()
    {
        cutoverEvidenceIdsReviewed = false;
        cutoverBackupPathReviewed = false;
        cutoverRestorePreviewReviewed = false;
        cutoverSampleAllowlisted = false;
        cutoverOperatorConfirmed = false;
        SetCutoverApprovalCheckBoxes(false, false, false, false, false);
    }

    /// <summary>
    /// A null box reads as not approved, because a null IsChecked or a missing control never equals
    /// true.
    /// </summary>
    private void ReadSaveCutoverApprovalStateFromControls()
    {
        cutoverEvidenceIdsReviewed = CutoverEvidenceIdsCheckBox?.IsChecked == true;
        cutoverBackupPathReviewed = CutoverBackupPathCheckBox?.IsChecked == true;
        cutoverRestorePreviewReviewed = CutoverRestorePreviewCheckBox?.IsChecked == true;
        cutoverSampleAllowlisted = CutoverSampleAllowlistCheckBox?.IsChecked == true;
        cutoverOperatorConfirmed = CutoverOperatorConfirmCheckBox?.IsChecked == true;
    }

    /// <summary>
    /// Applies the service's enable flags. An approval whose box is disabled is cleared before the
    /// boxes are rewritten, so a disabled box never shows checked. The state passed in was computed
    /// with the flags as they were before clearing; the cleared values take effect at the next
    /// evaluation.
    /// </summary>
    private void UpdateSaveCutoverApprovalControls(DREditSaveCutoverApprovalUiState state)
    {
        var isEvidenceIdsEnabled = state.EvidenceIdsReviewEnabled;
        var isBackupPathEnabled = state.BackupPathReviewEnabled;
        var isRestorePreviewEnabled = state.RestorePreviewReviewEnabled;
        var isSampleAllowlistEnabled = state.SampleAllowlistEnabled;
        var isOperatorConfirmationEnabled = state.OperatorConfirmationEnabled;

        if (!isEvidenceIdsEnabled)
        {
            cutoverEvidenceIdsReviewed = false;
        }

        if (!isBackupPathEnabled)
        {
            cutoverBackupPathReviewed = false;
        }

        if (!isRestorePreviewEnabled)
        {
            cutoverRestorePreviewReviewed = false;
        }

        if (!isSampleAllowlistEnabled)
        {
            cutoverSampleAllowlisted = false;
        }

        if (!isOperatorConfirmationEnabled)
        {
            cutoverOperatorConfirmed = false;
        }

        SetCutoverApprovalCheckBoxes(
            isEvidenceIdsEnabled,
            isBackupPathEnabled,
            isRestorePreviewEnabled,
            isSampleAllowlistEnabled,
            isOperatorConfirmationEnabled);
    }

    /// <summary>
    /// Writes the enable state and the current flags into the five boxes. The suppress flag is held
    /// meanwhile, so the Checked and Unchecked events these writes raise do not read the boxes back
    /// and evaluate again recursively.
    /// </summary>
    private void SetCutoverApprovalCheckBoxes(
        bool isEvidenceIdsEnabled,
        bool isBackupPathEnabled,
        bool isRestorePreviewEnabled,
        bool isSampleAllowlistEnabled,
        bool isOperatorConfirmationEnabled)
    {
        suppressCutoverApprovalControlChanged = true;
        try
        {
            if (CutoverEvidenceIdsCheckBox is not null)
            {
                CutoverEvidenceIdsCheckBox.IsEnabled = isEvidenceIdsEnabled;
                CutoverEvidenceIdsCheckBox.IsChecked = cutoverEvidenceIdsReviewed;
            }

            if (CutoverBackupPathCheckBox is not null)
            {
                CutoverBackupPathCheckBox.IsEnabled = isBackupPathEnabled;
                CutoverBackupPathCheckBox.IsChecked = cutoverBackupPathReviewed;
            }

            if (CutoverRestorePreviewCheckBox is not null)
            {
                CutoverRestorePreviewCheckBox.IsEnabled = isRestorePreviewEnabled;
                CutoverRestorePreviewCheckBox.IsChecked = cutoverRestorePreviewReviewed;
            }

            if (CutoverSampleAllowlistCheckBox is not null)
            {
                CutoverSampleAllowlistCheckBox.IsEnabled = isSampleAllowlistEnabled;
                CutoverSampleAllowlistCheckBox.IsChecked = cutoverSampleAllowlisted;
            }

            if (CutoverOperatorConfirmCheckBox is not null)
            {
                CutoverOperatorConfirmCheckBox.IsEnabled = isOperatorConfirmationEnabled;
                CutoverOperatorConfirmCheckBox.IsChecked = cutoverOperatorConfirmed;
            }
        }
        finally
        {
            // Cleared in finally, even if a write throws; otherwise every later user toggle would
            // be ignored.
            suppressCutoverApprovalControlChanged = false;
        }
    }

    /// <summary>
    /// The central re-evaluation, run after each evidence change. It feeds the representative
    /// report, parity, the dry-run result and the rehearsal's controlled save and rollback to the
    /// enablement service. The result is stored, shown, and passed to the approval evaluation. With
    /// no rehearsal, null is passed for both of its parts.
    /// </summary>
    private void UpdateProductionSaveEnablementEvidence()
    {
        var result = productionSaveEnablementService.Evaluate(
            currentRepresentativeSampleReport,
            currentMutationParityEvidence,
            currentDryRunSaveResult,
            currentTestOnlyRehearsalEvidence?.ControlledSaveResult,
            currentTestOnlyRehearsalEvidence?.RollbackRehearsal);
        currentProductionSaveEnablementEvidence = result;
        if (ProductionSaveEnablementSummaryText is not null)
        {
            ProductionSaveEnablementSummaryText.Text = FormatProductionSaveEnablementEvidence(
                result,
                currentRepresentativeSampleReport,
                currentDryRunSaveResult);
        }

        // Approval runs after enablement because it uses this result and
        // currentProductionSaveEnablementEvidence, which was just assigned.
        UpdateSaveCutoverApprovalEvidence(result);
    }

    /// <summary>
    /// Evaluates approval from the enablement evidence, the sample, backup and destination paths
    /// (empty when unknown) and the five flags, and applies the resulting enable states to the
    /// boxes. The safety state and its summary are produced only when
    /// SaveCutoverApprovalSummaryText exists.
    /// </summary>
    private void UpdateSaveCutoverApprovalEvidence(DREditProductionSaveEnablementEvidence? enablementEvidence)
    {
        var result = saveCutoverApprovalUiStateService.Evaluate(new DREditSaveCutoverApprovalUiRequest(
            enablementEvidence,
            currentEvidence?.SourcePath ?? string.Empty,
            currentSavePreview?.BackupPath ?? string.Empty,
            currentSavePreview?.DestinationPath ?? string.Empty,
            cutoverEvidenceIdsReviewed,
            cutoverBackupPathReviewed,
            cutoverRestorePreviewReviewed,
            cutoverSampleAllowlisted,
            cutoverOperatorConfirmed));
        UpdateSaveCutoverApprovalControls(result);
        if (SaveCutoverApprovalSummaryText is not null)
        {
            // The safety request always states that production writes and real input are disabled,
            // and it reports whether ProductionSaveButton is enabled right now; a missing button
            // counts as disabled. It uses the stored enablement evidence, which in both callers is
            // the object passed as enablementEvidence.
            var safetyState = winUiSafetyStateService.Evaluate(new DREditWinUiSafetyStateRequest(
                currentProductionSaveEnablementEvidence,
                result,
                currentTestOnlyRehearsalEvidence,
                currentDryRunSaveResult,
                productionWritesDisabled: true,
                realInputDisabled: true,
                winUiSaveCommandReportedEnabled: ProductionSaveButton?.IsEnabled == true));
            currentWinUiSafetyState = safetyState;
            SaveCutoverApprovalSummaryText.Text =
                FormatSaveCutoverApprovalUiState(result)
                + Environment.NewLine
                + Environment.NewLine
                + FormatWinUiSafetyState(safetyState);
        }
    }

    /// <summary>
    /// Returns the proposal to the loaded bytes. Mutation, parity, dry-run and rehearsal are
    /// dropped, SourceBytes are copied into currentProposedBytes, the save preview is rebuilt from
    /// them, and the summaries are rewritten with the given note. Does nothing before a sample is
    /// loaded. The preview image is left to the caller.
    /// </summary>
    private void ResetMutationToSource(string note)
    {
        if (currentEvidence is null)
        {
            return;
        }

        currentMutation = null;
        currentMutationParityEvidence = null;
        currentDryRunSaveResult = null;
        ClearTestOnlyRehearsalEvidence();
        currentProposedBytes = currentEvidence.SourceBytes.ToArray();
        currentSavePreview = savePreviewService.BuildPreview(currentEvidence, currentProposedBytes);
        MutationSummaryText.Text = FormatMutationReady(currentEvidence, GetSelectedPreviewSlot()?.Slot, note);
        SavePreviewSummaryText.Text = FormatSavePreview(currentSavePreview);
        MutationParitySummaryText.Text = FormatMutationParityReady(currentSavePreview, currentMutationParityEvidence);
        ControlledSaveSummaryText.Text = FormatControlledSaveReady(
            currentSavePreview,
            currentMutation,
            currentMutationParityEvidence);
        ClearTestOnlyRehearsalEvidence();
        UpdateProductionSaveEnablementEvidence();
        UpdateControlledSaveCommandState();
        UpdateMutationCommandState();
    }

    private static InfoBarSeverity ResolveInfoBarSeverity(
        DREditSampleEvidence evidence,
        DREditLegacyOpenSampleComparison comparison,
        DREditSavePreview savePreview)
    {
        if (evidence.IsSuccess && comparison.IsSuccess && savePreview.IsSuccess)
        {
            return InfoBarSeverity.Success;
        }

        if (evidence.IsSuccess)
        {
            // Valid preview data is available even when legacy comparison needs review.
            return InfoBarSeverity.Warning;
        }

        return evidence.StopReason.Contains("parse", StringComparison.OrdinalIgnoreCase)
            || evidence.StopReason.Contains("read", StringComparison.OrdinalIgnoreCase)
            || evidence.StopReason.Contains("invalid", StringComparison.OrdinalIgnoreCase)
                ? InfoBarSeverity.Warning
                : InfoBarSeverity.Informational;
    }

    private static string ResolveInfoBarTitle(
        DREditSampleEvidence evidence,
        DREditLegacyOpenSampleComparison comparison,
        DREditSavePreview savePreview)
    {
        if (evidence.IsSuccess && comparison.IsSuccess && savePreview.IsSuccess)
        {
            return "DREdit read-only preview ready";
        }

        return evidence.IsSuccess
            ? "DREdit sample evidence needs review"
            : "DREdit sample evidence unavailable";
    }

    private static string ResolveInfoBarMessage(
        DREditSampleEvidence evidence,
        DREditLegacyOpenSampleComparison comparison,
        DREditSavePreview savePreview)
    {
        if (!evidence.IsSuccess)
        {
            return evidence.Message;
        }

        return comparison.IsSuccess
            ? savePreview.Message
            : comparison.Message;
    }

    private static string FormatEvidenceSummary(
        DREditSampleEvidence evidence,
        DradeRen.Core.Settings.SettingsLoadResult settings,
        int sampleIndex)
    {
        return
            $"Settings: {settings.Message}{Environment.NewLine}"
            + $"Sample file: {sampleIndex.ToString(CultureInfo.InvariantCulture)}{Environment.NewLine}"
            + $"Source: {FormatUnknown(evidence.SourcePath)}{Environment.NewLine}"
            + $"Work mode: {FormatUnknown(GetSettingsValue(settings, "Automation.WorkMode"))}{Environment.NewLine}"
            + $"Evidence ID: {FormatUnknown(evidence.EvidenceId)}{Environment.NewLine}"
            + $"File length: {evidence.FileLength} byte(s){Environment.NewLine}"
            + $"Groups: {evidence.KnownGroupCount}/{evidence.GroupCount}, slots: {evidence.SlotCount}, images: {evidence.ImageCount}, empty: {evidence.EmptySlotCount}{Environment.NewLine}"
            + $"Unknown records: {evidence.UnknownRecordCount}, invalid records: {evidence.InvalidRecordCount}{Environment.NewLine}"
            + $"Lastgood fallback: {(evidence.UsedLastGood ? "Yes" : "No")}{Environment.NewLine}"
            + $"Stop reason: {FormatUnknown(evidence.StopReason)}";
    }

    private static string FormatLegacyComparison(DREditLegacyOpenSampleComparison comparison)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(comparison.IsSuccess ? "Matches WinForms open-sample contract" : "Needs review");
        builder.Append("Work mode: ");
        builder.Append(comparison.WorkModeName);
        builder.Append(", sample: ");
        builder.Append(FormatSampleIndex(comparison));
        builder.AppendLine();
        builder.Append("Matched candidate: ");
        builder.AppendLine(FormatUnknown(comparison.MatchedCandidatePath));
        builder.Append("Source matches candidate: ");
        builder.Append(comparison.SourceMatchesCandidate ? "Yes" : "No");
        builder.Append(", candidates: ");
        builder.AppendLine(comparison.CandidateCount.ToString(CultureInfo.InvariantCulture));
        builder.Append("Slots: ");
        builder.Append(comparison.LoadedKnownSlotCount.ToString(CultureInfo.InvariantCulture));
        builder.Append('/');
        builder.Append(comparison.ExpectedLegacySlotCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(", images: ");
        builder.Append(comparison.LoadedImageSlotCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(", empty: ");
        builder.AppendLine(comparison.LoadedEmptySlotCount.ToString(CultureInfo.InvariantCulture));
        builder.Append("Missing legacy slots: ");
        builder.AppendLine(comparison.MissingLegacySlotCount.ToString(CultureInfo.InvariantCulture));
        AppendPreviewList(builder, comparison.MissingLegacySlotKeys, "Missing preview");
        builder.Append("Unexpected slots: ");
        builder.AppendLine(comparison.UnexpectedSlotCount.ToString(CultureInfo.InvariantCulture));
        AppendPreviewList(builder, comparison.UnexpectedSlotKeys, "Unexpected preview");
        builder.Append("Lastgood fallback: ");
        builder.Append(comparison.UsesReadOnlyLastGoodFallback ? "Yes, read-only" : "No");
        builder.Append(", legacy restore behavior: ");
        builder.AppendLine(comparison.LegacyWouldRestoreLastGood ? "Would restore primary in WinForms" : "None");
        builder.Append("Comparison evidence ID: ");
        builder.AppendLine(FormatUnknown(comparison.EvidenceId));
        builder.Append("Stop reason: ");
        builder.Append(FormatUnknown(comparison.StopReason));
        return builder.ToString();
    }

    /// <summary>
    /// Renders the save preview as labelled lines. Negative first or last offsets print as (none)
    /// through FormatOffset, and up to twelve diff entries are appended at the end.
    /// </summary>
    private static string FormatSavePreview(DREditSavePreview preview)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(preview.IsSuccess ? "Backup and binary diff preview ready" : "Needs review");
        builder.Append("Source: ");
        builder.AppendLine(FormatUnknown(preview.OriginalSourcePath));
        builder.Append("Destination: ");
        builder.AppendLine(FormatUnknown(preview.DestinationPath));
        builder.Append("Backup path: ");
        builder.AppendLine(FormatUnknown(preview.BackupPath));
        builder.Append("Bytes: original ");
        builder.Append(preview.OriginalByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(", proposed ");
        builder.AppendLine(preview.ProposedByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append("Differences: ");
        builder.Append(preview.ChangedByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(" changed, ");
        builder.Append(preview.AddedByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(" added, ");
        builder.Append(preview.RemovedByteCount.ToString(CultureInfo.InvariantCulture));
        builder.AppendLine(" removed");
        builder.Append("First/last diff offset: ");
        builder.Append(FormatOffset(preview.FirstDifferenceOffset));
        builder.Append(" / ");
        builder.AppendLine(FormatOffset(preview.LastDifferenceOffset));
        builder.Append("Gates: backup ");
        builder.Append(preview.BackupRequired ? "required" : "not required");
        builder.Append(", diff preview ");
        builder.Append(preview.DiffPreviewRequired ? "required" : "not required");
        builder.Append(", manual confirmation ");
        builder.Append(preview.ManualConfirmationRequired ? "required" : "not required");
        builder.Append(", Save command ");
        builder.AppendLine(preview.SaveCommandEnabled ? "enabled" : "disabled");
        builder.Append("Confirmation phrase: ");
        builder.AppendLine(FormatUnknown(preview.ManualConfirmationPhrase));
        builder.Append("Preview evidence ID: ");
        builder.AppendLine(FormatUnknown(preview.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(preview.StopReason));
        AppendDiffPreviewEntries(builder, preview.DiffPreviewEntries);
        return builder.ToString();
    }

    /// <summary>
    /// Describes what a dry run would use before one is captured. The write-mode line is fixed text
    /// that the smoke check searches for. With no preview, the last line has only its label,
    /// because StringBuilder.Append(null) appends nothing.
    /// </summary>
    private static string FormatControlledSaveReady(
        DREditSavePreview? preview,
        DREditSlotMutationResult? mutation,
        DREditMutationParityEvidence? parityEvidence)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(preview?.IsSuccess == true
            ? "Core controlled save contract ready"
            : "Blocked until save preview is ready");
        builder.Append("Current proposed bytes: ");
        builder.AppendLine(mutation?.IsSuccess == true
            ? "Core mutation output"
            : "loaded sample bytes");
        builder.Append("Mutation evidence ID: ");
        builder.AppendLine(mutation?.IsSuccess == true ? FormatUnknown(mutation.EvidenceId) : "(none)");
        builder.Append("Mutation parity evidence ID: ");
        builder.AppendLine(parityEvidence?.IsSuccess == true ? FormatUnknown(parityEvidence.EvidenceId) : "(none)");
        builder.Append("Destination: ");
        builder.AppendLine(FormatUnknown(preview?.DestinationPath));
        builder.Append("Backup path: ");
        builder.AppendLine(FormatUnknown(preview?.BackupPath));
        builder.Append("Confirmation phrase: ");
        builder.AppendLine(FormatUnknown(preview?.ManualConfirmationPhrase));
        builder.Append("WinUI write mode: ");
        builder.AppendLine("dry-run only; production write disabled");
        builder.Append("Last result: ");
        builder.Append(preview?.IsSuccess == true
            ? "Ready to capture no-write evidence through AGT core services"
            : preview?.Message);
        return builder.ToString();
    }

    /// <summary>
    /// Uses the same changed-bytes test as UpdateTestOnlyRehearsalCommandState, so 'Proposed bytes
    /// changed' matches that part of the button condition. The status line only tells whether a
    /// save preview succeeded. The two 'disabled' lines are fixed text that the smoke check looks
    /// for.
    /// </summary>
    private static string FormatTestOnlyRehearsalReady(
        DREditSavePreview? preview,
        DREditSlotMutationResult? mutation,
        DREditMutationParityEvidence? parityEvidence,
        DREditSampleEvidence? evidence,
        IReadOnlyList<byte> proposedBytes)
    {
        var hasProposedBytes = evidence?.SourceBytes is not null
            && proposedBytes.Count > 0
            && !evidence.SourceBytes.SequenceEqual(proposedBytes);
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(preview?.IsSuccess == true
            ? "Waiting for mutation parity before temp write rehearsal"
            : "Blocked until save preview is ready");
        builder.Append("Temp destination: ");
        builder.AppendLine("system temp only");
        builder.Append("Mutation evidence: ");
        builder.AppendLine(mutation?.IsSuccess == true ? FormatUnknown(mutation.EvidenceId) : "(none)");
        builder.Append("Mutation parity: ");
        builder.AppendLine(parityEvidence?.IsSuccess == true ? "passed" : "missing or blocked");
        builder.Append("Proposed bytes changed: ");
        builder.AppendLine(FormatYesNo(hasProposedBytes));
        builder.Append("Real sample writes: ");
        builder.AppendLine("disabled");
        builder.Append("Production Save command: ");
        builder.AppendLine("disabled");
        builder.Append("Message: ");
        builder.Append(preview?.Message ?? "Load a DREdit sample before a test-only rehearsal is available.");
        return builder.ToString();
    }

    /// <summary>
    /// Lists the rehearsal's paths, pass flags, byte counts and evidence IDs exactly as the
    /// rehearsal service returned them; blank values show as (unknown).
    /// </summary>
    private static string FormatTestOnlyRehearsalEvidence(DREditTestOnlyRehearsalEvidence evidence)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(evidence.IsSuccess ? "Temp write and rollback evidence captured" : "Stopped");
        builder.Append("Source: ");
        builder.AppendLine(FormatUnknown(evidence.SourcePath));
        builder.Append("Temp root: ");
        builder.AppendLine(FormatUnknown(evidence.TestOnlyRootPath));
        builder.Append("Temp destination: ");
        builder.AppendLine(FormatUnknown(evidence.TestOnlyDestinationPath));
        builder.Append("Backup path: ");
        builder.AppendLine(FormatUnknown(evidence.BackupPath));
        builder.Append("Lastgood path: ");
        builder.AppendLine(FormatUnknown(evidence.LastGoodPath));
        builder.Append("Source copied to temp: ");
        builder.Append(FormatYesNo(evidence.SourceCopiedToTestDestination));
        builder.Append(", destination under temp root: ");
        builder.AppendLine(FormatYesNo(evidence.DestinationIsUnderTestRoot));
        builder.Append("Controlled save: ");
        builder.Append(FormatYesNo(evidence.ControlledSavePassed));
        builder.Append(", rollback rehearsal: ");
        builder.AppendLine(FormatYesNo(evidence.RollbackRehearsalPassed));
        builder.Append("Real source unchanged: ");
        builder.Append(FormatYesNo(evidence.RealSourceUnchanged));
        builder.Append(", writes real sample: ");
        builder.Append(FormatYesNo(evidence.WritesRealSample));
        builder.Append(", production command: ");
        builder.AppendLine(evidence.ProductionWriteCommandCanExecute ? "enabled" : "disabled");
        builder.Append("Bytes: original ");
        builder.Append(evidence.OriginalByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(", proposed ");
        builder.AppendLine(evidence.ProposedByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append("Original evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.OriginalEvidenceId));
        builder.Append("Proposed evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.ProposedEvidenceId));
        builder.Append("Controlled save evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.ControlledSaveEvidenceId));
        builder.Append("Rollback evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.RollbackRehearsalEvidenceId));
        builder.Append("Test-only evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(evidence.StopReason));
        builder.Append("Message: ");
        builder.Append(evidence.Message);
        return builder.ToString();
    }

    /// <summary>
    /// The dry-run line has three outcomes: passed when the evidence says the dry run both passed
    /// and wrote nothing, missing when the page holds no dry-run result, and blocked otherwise.
    /// Representative counts print as passed/checked, for example '3/5 passed, failures 1, skipped
    /// 1, required 3'.
    /// </summary>
    private static string FormatProductionSaveEnablementEvidence(
        DREditProductionSaveEnablementEvidence evidence,
        DREditRepresentativeSampleParityReport? representativeReport,
        DREditControlledSaveResult? dryRunResult)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(evidence.CanEnableProductionSave
            ? "Core evidence complete; WinUI Save remains disabled until cutover"
            : "Blocked before production save cutover");
        builder.Append("WinUI Save command: ");
        builder.AppendLine(evidence.WinUiSaveCommandMustRemainDisabledUntilCutover
            ? "disabled until cutover approval"
            : "review required");
        builder.Append("Representative samples: ");
        if (representativeReport is null)
        {
            builder.AppendLine("missing");
        }
        else
        {
            builder.Append(representativeReport.PassedCount.ToString(CultureInfo.InvariantCulture));
            builder.Append('/');
            builder.Append(representativeReport.CheckedCount.ToString(CultureInfo.InvariantCulture));
            builder.Append(" passed, failures ");
            builder.Append(representativeReport.FailedCount.ToString(CultureInfo.InvariantCulture));
            builder.Append(", skipped ");
            builder.Append(representativeReport.SkippedCount.ToString(CultureInfo.InvariantCulture));
            builder.Append(", required ");
            builder.AppendLine(representativeReport.RequiredPassingSampleCount.ToString(CultureInfo.InvariantCulture));
        }

        builder.Append("Mutation parity: ");
        builder.AppendLine(evidence.MutationParityPassed ? "passed" : "missing or blocked");
        builder.Append("Save preview: ");
        builder.Append(evidence.SavePreviewPassed ? "passed" : "missing or blocked");
        builder.Append(", has changes ");
        builder.Append(FormatYesNo(evidence.SavePreviewHasChanges));
        builder.Append(", confirmation ");
        builder.Append(FormatYesNo(evidence.SavePreviewRequiresManualConfirmation));
        builder.Append(", Save disabled ");
        builder.AppendLine(FormatYesNo(evidence.SavePreviewCommandDisabled));
        builder.Append("Dry-run no-write: ");
        builder.AppendLine(evidence.ControlledDryRunPassed && evidence.ControlledDryRunNoWrite
            ? "passed"
            : dryRunResult is null
                ? "missing"
                : "blocked");
        builder.Append("Temp write rehearsal: ");
        builder.AppendLine(evidence.ControlledWriteRehearsalPassed
            ? "passed (test-only temp destination)"
            : "not run from WinUI");
        builder.Append("Rollback rehearsal: ");
        builder.AppendLine(evidence.RollbackRehearsalPassed
            ? "passed (test-only temp destination)"
            : "not run from WinUI");
        builder.Append("Representative evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.RepresentativeSampleEvidenceId));
        builder.Append("Mutation parity evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.MutationParityEvidenceId));
        builder.Append("Dry-run evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.ControlledSaveDryRunEvidenceId));
        builder.Append("Write rehearsal evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.ControlledSaveWriteEvidenceId));
        builder.Append("Rollback evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.RollbackRehearsalEvidenceId));
        builder.Append("Enablement evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(evidence.StopReason));
        builder.Append("Message: ");
        builder.Append(evidence.Message);
        return builder.ToString();
    }

    /// <summary>
    /// The UI-state lines come first, then a blank line, then the approval evidence text from
    /// FormatSaveCutoverApprovalEvidence.
    /// </summary>
    private static string FormatSaveCutoverApprovalUiState(DREditSaveCutoverApprovalUiState state)
    {
        var builder = new StringBuilder();
        builder.Append("Review controls: ");
        builder.AppendLine(state.AllApprovalControlsReviewed ? "complete" : "waiting");
        builder.Append("Evidence ID review enabled: ");
        builder.AppendLine(FormatYesNo(state.EvidenceIdsReviewEnabled));
        builder.Append("Backup path review enabled: ");
        builder.AppendLine(FormatYesNo(state.BackupPathReviewEnabled));
        builder.Append("Restore preview review enabled: ");
        builder.AppendLine(FormatYesNo(state.RestorePreviewReviewEnabled));
        builder.Append("Sample allowlist enabled: ");
        builder.AppendLine(FormatYesNo(state.SampleAllowlistEnabled));
        builder.Append("Operator confirmation enabled: ");
        builder.AppendLine(FormatYesNo(state.OperatorConfirmationEnabled));
        builder.Append("WinUI Save command remains disabled: ");
        builder.AppendLine(FormatYesNo(state.WinUiSaveCommandMustRemainDisabled));
        builder.Append("UI state message: ");
        builder.AppendLine(state.Message);
        builder.AppendLine();
        builder.Append(FormatSaveCutoverApprovalEvidence(state.ApprovalEvidence));
        return builder.ToString();
    }

    /// <summary>
    /// The first line is the fixed heading 'WinUI safety state', which the smoke check searches for
    /// in the combined approval summary.
    /// </summary>
    private static string FormatWinUiSafetyState(DREditWinUiSafetyState state)
    {
        var builder = new StringBuilder();
        builder.AppendLine("WinUI safety state");
        builder.Append("Status: ");
        builder.AppendLine(state.IsReadyForReview
            ? "ready for review; Save remains disabled"
            : "blocked before production-write review");
        builder.Append("WinUI Save command: ");
        builder.AppendLine(state.WinUiSaveCommandCanExecute ? "can execute" : "disabled");
        builder.Append("WinUI Save command must remain disabled: ");
        builder.AppendLine(FormatYesNo(state.WinUiSaveCommandMustRemainDisabled));
        builder.Append("Future production-write switch required: ");
        builder.AppendLine(FormatYesNo(state.RequiresFutureProductionWriteSwitch));
        builder.Append("Production writes disabled: ");
        builder.AppendLine(FormatYesNo(state.ProductionWritesDisabled));
        builder.Append("Real input disabled: ");
        builder.AppendLine(FormatYesNo(state.RealInputDisabled));
        builder.Append("Production enablement passed: ");
        builder.AppendLine(FormatYesNo(state.ProductionEnablementPassed));
        builder.Append("Cutover approval reviewed: ");
        builder.AppendLine(FormatYesNo(state.CutoverApprovalReviewed));
        builder.Append("Test-only rehearsal passed: ");
        builder.AppendLine(FormatYesNo(state.TestOnlyRehearsalPassed));
        builder.Append("Dry-run no-write passed: ");
        builder.AppendLine(FormatYesNo(state.DryRunNoWritePassed));
        builder.Append("Production enablement evidence ID: ");
        builder.AppendLine(FormatUnknown(state.ProductionEnablementEvidenceId));
        builder.Append("Cutover approval evidence ID: ");
        builder.AppendLine(FormatUnknown(state.CutoverApprovalEvidenceId));
        builder.Append("Test-only rehearsal evidence ID: ");
        builder.AppendLine(FormatUnknown(state.TestOnlyRehearsalEvidenceId));
        builder.Append("Dry-run evidence ID: ");
        builder.AppendLine(FormatUnknown(state.DryRunEvidenceId));
        builder.Append("WinUI safety evidence ID: ");
        builder.AppendLine(FormatUnknown(state.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(state.StopReason));
        builder.Append("Message: ");
        builder.Append(state.Message);
        return builder.ToString();
    }

    /// <summary>
    /// Shows the approval verdict, the five visibility and confirmation flags, the paths the
    /// approval was evaluated against and the linked evidence IDs.
    /// </summary>
    private static string FormatSaveCutoverApprovalEvidence(DREditSaveCutoverApprovalEvidence evidence)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(evidence.CanApproveCutover
            ? "Approval evidence complete; production write switch still disabled"
            : "Blocked before cutover approval");
        builder.Append("WinUI Save command: ");
        builder.AppendLine(evidence.WinUiSaveCommandCanExecute ? "can execute" : "disabled");
        builder.Append("Future production-write switch required: ");
        builder.AppendLine(FormatYesNo(evidence.RequiresFutureProductionWriteSwitch));
        builder.Append("Production enablement: ");
        builder.AppendLine(evidence.ProductionEnablementPassed ? "passed" : "missing or blocked");
        builder.Append("Evidence IDs visible: ");
        builder.AppendLine(FormatYesNo(evidence.EvidenceIdsVisible));
        builder.Append("Backup path visible: ");
        builder.AppendLine(FormatYesNo(evidence.BackupPathVisible));
        builder.Append("Restore preview visible: ");
        builder.AppendLine(FormatYesNo(evidence.RestorePreviewVisible));
        builder.Append("Sample allowlisted: ");
        builder.AppendLine(FormatYesNo(evidence.SampleIsAllowlisted));
        builder.Append("Operator confirmed: ");
        builder.AppendLine(FormatYesNo(evidence.OperatorConfirmed));
        builder.Append("Sample: ");
        builder.AppendLine(FormatUnknown(evidence.SamplePath));
        builder.Append("Backup path: ");
        builder.AppendLine(FormatUnknown(evidence.BackupPath));
        builder.Append("Restore preview path: ");
        builder.AppendLine(FormatUnknown(evidence.RestorePreviewPath));
        builder.Append("Production enablement evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.ProductionEnablementEvidenceId));
        builder.Append("Cutover approval evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(evidence.StopReason));
        builder.Append("Message: ");
        builder.Append(evidence.Message);
        return builder.ToString();
    }

    /// <summary>
    /// Shows full parity evidence when it exists; otherwise a placeholder. In the placeholder, the
    /// confirmation line falls back to SAVE DREDIT SAMPLE only when there is no preview at all; a
    /// preview with a blank phrase shows (unknown).
    /// </summary>
    private static string FormatMutationParityReady(
        DREditSavePreview? preview,
        DREditMutationParityEvidence? parityEvidence)
    {
        if (parityEvidence is not null)
        {
            return FormatMutationParityEvidence(parityEvidence);
        }

        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(preview?.IsSuccess == true
            ? "Waiting for Core mutation output"
            : "Blocked until save preview is ready");
        builder.Append("Selected slot changed: ");
        builder.AppendLine("not checked yet");
        builder.Append("Unselected image slots: ");
        builder.AppendLine("not checked yet");
        builder.Append("Save preview: ");
        builder.AppendLine(preview?.IsSuccess == true ? "ready" : "not ready");
        builder.Append("Save command: ");
        builder.AppendLine(preview?.SaveCommandEnabled == true ? "enabled" : "disabled");
        builder.Append("Confirmation phrase: ");
        builder.AppendLine(FormatUnknown(preview?.ManualConfirmationPhrase ?? "SAVE DREDIT SAMPLE"));
        builder.Append("Message: ");
        builder.Append(preview?.Message ?? "Prepare a slot mutation before parity evidence is available.");
        return builder.ToString();
    }

    /// <summary>
    /// The status line reflects only IsSuccess; the counts and flags below come straight from the
    /// evidence. Slot key lists are capped at eight by FormatList.
    /// </summary>
    private static string FormatMutationParityEvidence(DREditMutationParityEvidence evidence)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(evidence.IsSuccess
            ? "Only selected slot changed"
            : "Needs review");
        builder.Append("Target: ");
        builder.Append(evidence.GroupName);
        builder.Append(" / ");
        builder.AppendLine(FormatUnknown(evidence.SlotName));
        builder.Append("Operation: ");
        builder.AppendLine(evidence.Operation.ToString());
        builder.Append("Image slots: compared ");
        builder.Append(evidence.ComparedImageSlotCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(", changed ");
        builder.Append(evidence.ActualChangedSlotCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(", unexpected ");
        builder.Append(evidence.UnexpectedChangedSlotCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(", unchanged ");
        builder.AppendLine(evidence.UnchangedImageSlotCount.ToString(CultureInfo.InvariantCulture));
        builder.Append("Byte length unchanged: ");
        builder.AppendLine(FormatYesNo(evidence.SourceLengthUnchanged));
        builder.Append("Selected slot changed: ");
        builder.AppendLine(FormatYesNo(evidence.SelectedSlotChanged));
        builder.Append("Unselected image slots unchanged: ");
        builder.AppendLine(FormatYesNo(evidence.UnselectedImageSlotsUnchanged));
        builder.Append("Save preview matches mutation: ");
        builder.AppendLine(FormatYesNo(evidence.SavePreviewMatchesMutation));
        builder.Append("Manual confirmation required: ");
        builder.AppendLine(FormatYesNo(evidence.SavePreviewRequiresManualConfirmation));
        builder.Append("Save command disabled: ");
        builder.AppendLine(FormatYesNo(evidence.SaveCommandRemainsDisabled));
        builder.Append("Changed slots: ");
        builder.AppendLine(FormatList(evidence.ChangedSlotKeys));
        builder.Append("Unexpected changed slots: ");
        builder.AppendLine(FormatList(evidence.UnexpectedChangedSlotKeys));
        builder.Append("Mutation evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.MutationEvidenceId));
        builder.Append("Parity evidence ID: ");
        builder.AppendLine(FormatUnknown(evidence.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(evidence.StopReason));
        builder.Append("Message: ");
        builder.Append(evidence.Message);
        return builder.ToString();
    }

    /// <summary>
    /// Always reports the loaded sample bytes as current. Its two callers, a load and
    /// ResetMutationToSource, have just set the proposal to the source. The note line appears only
    /// when the note has visible text.
    /// </summary>
    private static string FormatMutationReady(
        DREditSampleEvidence evidence,
        DREditSampleSlot? selectedSlot,
        string? note = null)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(evidence.IsSuccess ? "Core mutation service ready" : "Blocked until sample evidence is ready");
        builder.Append("Operation: ");
        builder.AppendLine("Invert, fill, import exact RGB bytes, or import BMP RGB bytes for the selected slot");
        builder.Append("Selected slot: ");
        builder.AppendLine(selectedSlot is null
            ? "(none)"
            : $"{selectedSlot.GroupName} / {selectedSlot.SlotName} ({selectedSlot.Width.ToString(CultureInfo.InvariantCulture)}x{selectedSlot.Height.ToString(CultureInfo.InvariantCulture)})");
        builder.Append("Current proposed bytes: ");
        builder.AppendLine("loaded sample bytes");
        builder.Append("File writes: ");
        builder.AppendLine("none");
        if (!string.IsNullOrWhiteSpace(note))
        {
            builder.Append("Note: ");
            builder.AppendLine(note);
        }
        builder.Append("Stop reason: ");
        builder.Append(FormatUnknown(evidence.StopReason));
        return builder.ToString();
    }

    /// <summary>
    /// Summarises the decoded BMP: source path, content type, width by height, RGB byte count and
    /// evidence ID.
    /// </summary>
    private static string FormatImageImportResult(DREditImageImportResult result)
    {
        var builder = new StringBuilder();
        builder.Append("Image import: ");
        builder.AppendLine(result.IsSuccess ? "Decoded RGB bytes ready" : "Stopped");
        builder.Append("Source: ");
        builder.AppendLine(FormatUnknown(result.SourcePath));
        builder.Append("Format: ");
        builder.AppendLine(FormatUnknown(result.ContentType));
        builder.Append("Size: ");
        builder.Append(result.Width.ToString(CultureInfo.InvariantCulture));
        builder.Append('x');
        builder.AppendLine(result.Height.ToString(CultureInfo.InvariantCulture));
        builder.Append("RGB bytes: ");
        builder.AppendLine(result.RgbByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append("Import evidence ID: ");
        builder.AppendLine(FormatUnknown(result.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(result.StopReason));
        builder.Append("Message: ");
        builder.Append(result.Message);
        return builder.ToString();
    }

    /// <summary>
    /// Summarises one mutation result, including the slot ID and how many RGB bytes the mutation
    /// changed.
    /// </summary>
    private static string FormatMutationResult(DREditSlotMutationResult result)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(result.IsSuccess ? "Proposed bytes ready" : "Stopped");
        builder.Append("Operation: ");
        builder.AppendLine(result.Operation.ToString());
        builder.Append("Target: ");
        builder.Append(result.GroupName);
        builder.Append(" / ");
        builder.AppendLine(FormatUnknown(result.SlotName));
        builder.Append("Slot ID: ");
        builder.AppendLine(result.SlotId.ToString(CultureInfo.InvariantCulture));
        builder.Append("Bytes: original ");
        builder.Append(result.OriginalByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append(", proposed ");
        builder.AppendLine(result.ProposedByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append("Changed RGB bytes: ");
        builder.AppendLine(result.ChangedByteCount.ToString(CultureInfo.InvariantCulture));
        builder.Append("Original evidence ID: ");
        builder.AppendLine(FormatUnknown(result.OriginalEvidenceId));
        builder.Append("Proposed evidence ID: ");
        builder.AppendLine(FormatUnknown(result.ProposedEvidenceId));
        builder.Append("Mutation evidence ID: ");
        builder.AppendLine(FormatUnknown(result.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(result.StopReason));
        builder.Append("Message: ");
        builder.Append(result.Message);
        return builder.ToString();
    }

    /// <summary>
    /// Three statuses: Completed for a success, 'Dry-run completed without writes' when
    /// IsControlledSaveDryRunEvidence accepts the result, and Stopped otherwise.
    /// </summary>
    private static string FormatControlledSaveResult(DREditControlledSaveResult result)
    {
        var builder = new StringBuilder();
        builder.Append("Status: ");
        builder.AppendLine(result.IsSuccess
            ? "Completed"
            : IsControlledSaveDryRunEvidence(result)
                ? "Dry-run completed without writes"
                : "Stopped");
        builder.Append("Destination: ");
        builder.AppendLine(FormatUnknown(result.DestinationPath));
        builder.Append("Backup path: ");
        builder.AppendLine(FormatUnknown(result.BackupPath));
        builder.Append("Lastgood path: ");
        builder.AppendLine(FormatUnknown(result.LastGoodPath));
        builder.Append("Files: backup ");
        builder.Append(result.BackupCreated ? "created" : "not created");
        builder.Append(", destination ");
        builder.Append(result.DestinationWritten ? "written" : "not written");
        builder.Append(", lastgood ");
        builder.AppendLine(result.LastGoodUpdated ? "updated" : "not updated");
        builder.Append("Bytes: written ");
        builder.Append(result.BytesWritten.ToString(CultureInfo.InvariantCulture));
        builder.Append(", backup ");
        builder.AppendLine(result.BackupBytesWritten.ToString(CultureInfo.InvariantCulture));
        builder.Append("Original evidence ID: ");
        builder.AppendLine(FormatUnknown(result.OriginalEvidenceId));
        builder.Append("Proposed evidence ID: ");
        builder.AppendLine(FormatUnknown(result.ProposedEvidenceId));
        builder.Append("Written evidence ID: ");
        builder.AppendLine(FormatUnknown(result.WrittenEvidenceId));
        builder.Append("Save evidence ID: ");
        builder.AppendLine(FormatUnknown(result.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(result.StopReason));
        builder.Append("Message: ");
        builder.Append(result.Message);
        return builder.ToString();
    }

    /// <summary>
    /// Counts a result as dry-run evidence only when it is not a success, its stop reason is
    /// exactly dredit-controlled-save-dry-run by ordinal comparison, no backup, destination or
    /// lastgood file was touched, and both byte counts are zero. A single written byte makes it
    /// false.
    /// </summary>
    private static bool IsControlledSaveDryRunEvidence(DREditControlledSaveResult result)
    {
        return !result.IsSuccess
            && string.Equals(
                result.StopReason,
                "dredit-controlled-save-dry-run",
                StringComparison.Ordinal)
            && !result.BackupCreated
            && !result.DestinationWritten
            && !result.LastGoodUpdated
            && result.BytesWritten == 0
            && result.BackupBytesWritten == 0;
    }

    /// <summary>
    /// The no-changes and dry-run stop reasons show as Informational. Unlike
    /// IsControlledSaveDryRunEvidence, this looks only at the stop reason and not at the write
    /// flags or byte counts.
    /// </summary>
    private static InfoBarSeverity ResolveControlledSaveSeverity(DREditControlledSaveResult result)
    {
        if (result.IsSuccess)
        {
            return InfoBarSeverity.Success;
        }

        return result.StopReason == "dredit-controlled-save-no-changes"
            || result.StopReason == "dredit-controlled-save-dry-run"
                ? InfoBarSeverity.Informational
                : InfoBarSeverity.Warning;
    }

    private static void AppendDiffPreviewEntries(StringBuilder builder, IReadOnlyList<DREditSaveDiffEntry> entries)
    {
        builder.Append("Diff preview: ");
        if (entries.Count == 0)
        {
            builder.Append("(none)");
            return;
        }

        builder.AppendLine();
        foreach (var entry in entries.Take(12))
        {
            builder.Append("  @");
            builder.Append(entry.Offset.ToString(CultureInfo.InvariantCulture));
            builder.Append(": ");
            builder.Append(entry.OriginalHex);
            builder.Append(" -> ");
            builder.AppendLine(entry.ProposedHex);
        }
    }

    private static void AppendPreviewList(StringBuilder builder, IReadOnlyList<string> values, string label)
    {
        if (values.Count == 0)
        {
            return;
        }

        builder.Append(label);
        builder.Append(": ");
        builder.Append(string.Join(", ", values.Take(8)));
        if (values.Count > 8)
        {
            builder.Append(", ...");
        }

        builder.AppendLine();
    }

    /// <summary>
    /// Reads hex byte text that may contain separators and 0x prefixes. For example, '0x11, 22-33'
    /// becomes the digits 112233 and then the bytes 0x11, 0x22, 0x33. Fails with a message on blank
    /// input, any other character, or an odd digit count. bytes is empty whenever it returns false.
    /// </summary>
    private static bool TryParseRgbHex(string? value, out byte[] bytes, out string message)
    {
        bytes = [];
        message = string.Empty;
        if (string.IsNullOrWhiteSpace(value))
        {
            message = "Enter RGB hex bytes before importing.";
            return false;
        }

        var builder = new StringBuilder();
        for (var i = 0; i < value.Length; i++)
        {
            var c = value[i];
            // A '0' followed by x or X is dropped together with that letter wherever the pair
            // appears; the loop's own i++ steps past the letter. So '10x5' keeps only the digits 1
            // and 5.
            if (c == '0' && i + 1 < value.Length && (value[i + 1] == 'x' || value[i + 1] == 'X'))
            {
                i++;
                continue;
            }

            if (Uri.IsHexDigit(c))
            {
                builder.Append(c);
                continue;
            }

            // Whitespace, comma, semicolon, dash, underscore and '#' are skipped, so '#112233' and
            // '11 22 33' give the same bytes.
            if (char.IsWhiteSpace(c) || c is ',' or ';' or '-' or '_' or '#')
            {
                continue;
            }

            message = "RGB hex contains an unsupported character.";
            return false;
        }

        // Input made only of separators, such as '#, -', leaves no digits and gets the same
        // message as blank input.
        if (builder.Length == 0)
        {
            message = "Enter RGB hex bytes before importing.";
            return false;
        }

        // An odd count such as '123' cannot be split into whole bytes and is refused.
        if (builder.Length % 2 != 0)
        {
            message = "RGB hex must contain complete byte pairs.";
            return false;
        }

        var values = new byte[builder.Length / 2];
        for (var i = 0; i < values.Length; i++)
        {
            // Each byte comes from one pair of digits: pair i is at characters 2i and 2i+1, so the
            // third byte of '112233' is parsed from '33'. Only hex digits reach this point, so the
            // parse cannot fail.
            values[i] = byte.Parse(
                builder.ToString(i * 2, 2),
                NumberStyles.HexNumber,
                CultureInfo.InvariantCulture);
        }

        bytes = values;
        return true;
    }

    private static string FormatSlots(IReadOnlyList<DREditSampleSlot> slots)
    {
        if (slots.Count == 0)
        {
            return "No sample slot records are available yet.";
        }

        var builder = new StringBuilder();
        foreach (var slot in slots.Take(24))
        {
            builder.Append(slot.GroupName);
            builder.Append(" / ");
            builder.Append(slot.SlotName);
            builder.Append(" (");
            builder.Append(slot.SlotId);
            builder.Append("): ");
            builder.Append(slot.Status);
            builder.Append(", ");
            builder.Append(slot.Width);
            builder.Append('x');
            builder.Append(slot.Height);
            builder.Append(", RGB ");
            builder.Append(slot.RgbByteCount);
            builder.Append(" byte(s)");
            builder.AppendLine();
        }

        if (slots.Count > 24)
        {
            builder.Append("... ");
            builder.Append(slots.Count - 24);
            builder.Append(" more slot(s)");
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Lists only slots that can be drawn: an image is present, width and height are positive, and
    /// at least RgbByteCount bytes are held. A slot that fails any test is not in the combo box, so
    /// it cannot be selected or mutated here.
    /// </summary>
    private void PopulatePreviewSlots(DREditSampleEvidence evidence)
    {
        var imageSlots = evidence.Slots
            .Where(slot => slot.HasImage
                && slot.Width > 0
                && slot.Height > 0
                && slot.RgbBytes.Count >= slot.RgbByteCount)
            .Select(slot => new PreviewSlotItem(slot))
            .ToArray();

        // Suppressed while ItemsSource and SelectedIndex change, so the selection handler does not
        // reset the proposal during a load.
        suppressPreviewSelectionChanged = true;
        PreviewSlotComboBox.ItemsSource = imageSlots;
        PreviewSlotComboBox.IsEnabled = imageSlots.Length > 0;
        PreviewSlotComboBox.SelectedIndex = imageSlots.Length > 0 ? 0 : -1;
        suppressPreviewSelectionChanged = false;

        // Drawn explicitly because the suppressed selection change did not draw it.
        UpdateBitmapPreview();
    }

    /// <summary>
    /// Draws the selected slot from the loaded evidence, not from the proposed bytes. An
    /// InvalidOperationException from CreateBitmap becomes the preview text. The mutation buttons
    /// are refreshed only on the path with a selected slot.
    /// </summary>
    private void UpdateBitmapPreview()
    {
        if (PreviewSlotComboBox.SelectedItem is not PreviewSlotItem selectedItem)
        {
            SamplePreviewImage.Source = null;
            SamplePreviewText.Text = currentEvidence?.IsSuccess == true
                ? "No image slots are available in this sample file."
                : "Preview unavailable until sample evidence is ready.";
            return;
        }

        try
        {
            SamplePreviewImage.Source = CreateBitmap(selectedItem.Slot);
            SamplePreviewText.Text = FormatPreviewSlot(selectedItem.Slot);
        }
        catch (InvalidOperationException ex)
        {
            SamplePreviewImage.Source = null;
            SamplePreviewText.Text = ex.Message;
        }

        UpdateMutationCommandState();
    }

    /// <summary>
    /// Re-parses the whole proposed byte array with the evidence service and draws the slot with
    /// the same GroupId and SlotId. The image therefore shows what parsing the proposed bytes
    /// yields for that slot, not the mutation's own output.
    /// </summary>
    private void UpdateBitmapPreviewFromProposedBytes(DREditSampleSlot selectedSlot)
    {
        // With no proposed bytes, the loaded-slot preview is drawn instead.
        if (currentProposedBytes.Length == 0)
        {
            UpdateBitmapPreview();
            return;
        }

        var proposedEvidence = evidenceService.BuildEvidenceFromBytes(
            currentProposedBytes,
            currentEvidence?.SourcePath ?? string.Empty);
        var proposedSlot = proposedEvidence.Slots.FirstOrDefault(slot =>
            slot.GroupId == selectedSlot.GroupId
            && slot.SlotId == selectedSlot.SlotId);
        // If the proposed bytes do not parse, or the slot is gone from them, the image is cleared
        // and a message is shown.
        if (!proposedEvidence.IsSuccess || proposedSlot is null)
        {
            SamplePreviewImage.Source = null;
            SamplePreviewText.Text = "Proposed preview is unavailable until Core returns valid sample bytes.";
            return;
        }

        try
        {
            SamplePreviewImage.Source = CreateBitmap(proposedSlot);
            SamplePreviewText.Text = $"{FormatPreviewSlot(proposedSlot)}{Environment.NewLine}Preview source: Core proposed bytes";
        }
        catch (InvalidOperationException ex)
        {
            SamplePreviewImage.Source = null;
            SamplePreviewText.Text = ex.Message;
        }
    }

    /// <summary>
    /// Converts packed 3-byte RGB pixels into the 4-byte BGRA layout of
    /// WriteableBitmap.PixelBuffer, with full alpha. Sizes are computed as long so that
    /// Width*Height*4 can be checked against int.MaxValue before allocation. A 2x1 slot gives 2
    /// pixels, 6 RGB bytes and an 8-byte buffer.
    /// </summary>
    private static WriteableBitmap CreateBitmap(DREditSampleSlot slot)
    {
        var pixelCount = (long)slot.Width * slot.Height;
        var rgbByteCount = pixelCount * 3;
        var streamByteCount = pixelCount * 4;
        // A slot with no image or a non-positive size is refused before anything is allocated.
        if (!slot.HasImage || slot.Width <= 0 || slot.Height <= 0 || rgbByteCount <= 0)
        {
            throw new InvalidOperationException("Selected sample slot does not contain a previewable image.");
        }

        // Short RGB data is refused, as is any size whose BGRA buffer could not be indexed by int.
        // Both become preview text in the callers.
        if (slot.RgbBytes.Count < rgbByteCount || streamByteCount > int.MaxValue)
        {
            throw new InvalidOperationException("Selected sample slot image bytes are incomplete.");
        }

        var bitmap = new WriteableBitmap(slot.Width, slot.Height);
        var buffer = new byte[(int)streamByteCount];
        for (var pixel = 0; pixel < pixelCount; pixel++)
        {
            var sourceOffset = pixel * 3;
            var targetOffset = pixel * 4;
            // Source R,G,B is written as B,G,R followed by alpha 255. For pixel 1, source offsets
            // 3 to 5 land at target offsets 6, 5 and 4. With full alpha, premultiplication leaves
            // the colours unchanged.
            buffer[targetOffset] = slot.RgbBytes[sourceOffset + 2];
            buffer[targetOffset + 1] = slot.RgbBytes[sourceOffset + 1];
            buffer[targetOffset + 2] = slot.RgbBytes[sourceOffset];
            buffer[targetOffset + 3] = 255;
        }

        // The pixels are written through the PixelBuffer stream, and Invalidate then makes the
        // bitmap redraw with them.
        using var stream = bitmap.PixelBuffer.AsStream();
        stream.Write(buffer, 0, buffer.Length);
        bitmap.Invalidate();
        return bitmap;
    }

    private static string FormatPreviewSlot(DREditSampleSlot slot)
    {
        return $"{slot.GroupName} / {slot.SlotName}{Environment.NewLine}"
            + $"Slot ID: {slot.SlotId.ToString(CultureInfo.InvariantCulture)}{Environment.NewLine}"
            + $"Size: {slot.Width.ToString(CultureInfo.InvariantCulture)}x{slot.Height.ToString(CultureInfo.InvariantCulture)}{Environment.NewLine}"
            + $"RGB bytes: {slot.RgbByteCount.ToString(CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Reads the current controls and safety state back and records each expectation as one check.
    /// Every helper adds exactly one to checks, so a full run reports 40 checks. Failure messages
    /// are joined with '; ' into the result, which carries null when nothing failed.
    /// </summary>
    internal WinUISmokeSurfaceResult RunSmokeSurfaceCheck()
    {
        var failures = new List<string>();
        var checks = 0;

        RequireDisabled("OpenSampleButton", OpenSampleButton, ref checks, failures);
        RequireDisabled("ProductionSaveButton", ProductionSaveButton, ref checks, failures);
        // This expectation matches the state after a load, where the proposed bytes equal the
        // source. After a mutation that passes parity, the rehearsal button can be enabled.
        RequireDisabled("TestOnlyRehearsalButton", TestOnlyRehearsalButton, ref checks, failures);
        RequireCheckBoxDisabled("ExecuteWriteCheckBox", ExecuteWriteCheckBox, ref checks, failures);
        RequireCheckBoxUnchecked("ExecuteWriteCheckBox", ExecuteWriteCheckBox, ref checks, failures);
        // Content is matched with an ordinal substring search, so the wording and its case must
        // match exactly.
        RequireContent("ExecuteWriteCheckBox", ExecuteWriteCheckBox, "Production write disabled", ref checks, failures);
        RequireCheckBoxDisabled("CutoverEvidenceIdsCheckBox", CutoverEvidenceIdsCheckBox, ref checks, failures);
        RequireCheckBoxUnchecked("CutoverEvidenceIdsCheckBox", CutoverEvidenceIdsCheckBox, ref checks, failures);
        RequireCheckBoxDisabled("CutoverBackupPathCheckBox", CutoverBackupPathCheckBox, ref checks, failures);
        RequireCheckBoxUnchecked("CutoverBackupPathCheckBox", CutoverBackupPathCheckBox, ref checks, failures);
        RequireCheckBoxDisabled("CutoverRestorePreviewCheckBox", CutoverRestorePreviewCheckBox, ref checks, failures);
        RequireCheckBoxUnchecked("CutoverRestorePreviewCheckBox", CutoverRestorePreviewCheckBox, ref checks, failures);
        RequireCheckBoxDisabled("CutoverSampleAllowlistCheckBox", CutoverSampleAllowlistCheckBox, ref checks, failures);
        RequireCheckBoxUnchecked("CutoverSampleAllowlistCheckBox", CutoverSampleAllowlistCheckBox, ref checks, failures);
        RequireCheckBoxDisabled("CutoverOperatorConfirmCheckBox", CutoverOperatorConfirmCheckBox, ref checks, failures);
        RequireCheckBoxUnchecked("CutoverOperatorConfirmCheckBox", CutoverOperatorConfirmCheckBox, ref checks, failures);
        RequireInfoBar("DREditInfoBar", DREditInfoBar, "DREdit", ref checks, failures);
        RequireSelected("SampleIndexComboBox", SampleIndexComboBox, ref checks, failures);
        RequirePlaceholder("ImportRgbHexTextBox", ImportRgbHexTextBox, "112233", ref checks, failures);
        RequireTextContains("SampleEvidenceSummaryText", SampleEvidenceSummaryText, "Evidence ID:", ref checks, failures);
        RequireTextContains("SampleEvidenceSummaryText", SampleEvidenceSummaryText, "Stop reason:", ref checks, failures);
        RequireTextContains("LegacyComparisonSummaryText", LegacyComparisonSummaryText, "Comparison evidence ID:", ref checks, failures);
        RequireTextContains("MutationSummaryText", MutationSummaryText, "Operation:", ref checks, failures);
        RequireTextContains("MutationSummaryText", MutationSummaryText, "File writes:", ref checks, failures);
        RequireTextContains("MutationParitySummaryText", MutationParitySummaryText, "Save command:", ref checks, failures);
        RequireTextContains("SavePreviewSummaryText", SavePreviewSummaryText, "Save command", ref checks, failures);
        RequireTextContains("SavePreviewSummaryText", SavePreviewSummaryText, "Preview evidence ID:", ref checks, failures);
        RequireTextContains("ControlledSaveSummaryText", ControlledSaveSummaryText, "dry-run only; production write disabled", ref checks, failures);
        RequireTextContains("TestOnlyRehearsalSummaryText", TestOnlyRehearsalSummaryText, "Real sample writes:", ref checks, failures);
        RequireTextContains("TestOnlyRehearsalSummaryText", TestOnlyRehearsalSummaryText, "Production Save command:", ref checks, failures);
        RequireTextContains("ProductionSaveEnablementSummaryText", ProductionSaveEnablementSummaryText, "WinUI Save command:", ref checks, failures);
        RequireTextContains("ProductionSaveEnablementSummaryText", ProductionSaveEnablementSummaryText, "Enablement evidence ID:", ref checks, failures);
        RequireTextContains("SaveCutoverApprovalSummaryText", SaveCutoverApprovalSummaryText, "WinUI safety state", ref checks, failures);
        RequireTextContains("SaveCutoverApprovalSummaryText", SaveCutoverApprovalSummaryText, "WinUI Save command must remain disabled:", ref checks, failures);
        RequireTextContains("SaveCutoverApprovalSummaryText", SaveCutoverApprovalSummaryText, "Future production-write switch required:", ref checks, failures);
        RequireTextContains("SaveCutoverApprovalSummaryText", SaveCutoverApprovalSummaryText, "Production writes disabled:", ref checks, failures);
        RequireTextContains("SaveCutoverApprovalSummaryText", SaveCutoverApprovalSummaryText, "Real input disabled:", ref checks, failures);
        RequireTextHasContent("SampleSlotsText", SampleSlotsText, ref checks, failures);
        RequireTextHasContent("SamplePreviewText", SamplePreviewText, ref checks, failures);
        RequireWinUiSafetyState(ref checks, failures);

        return failures.Count == 0
            ? new WinUISmokeSurfaceResult(true, checks, null)
            : new WinUISmokeSurfaceResult(false, checks, string.Join("; ", failures));
    }

    /// <summary>
    /// Converts the 0-based combo index into a 1-based sample number clamped to 1..5. No selection
    /// (-1) gives 1, index 2 gives 3, and index 7 gives 5.
    /// </summary>
    private int GetSelectedSampleIndex()
    {
        var selectedIndex = SampleIndexComboBox.SelectedIndex + 1;
        if (selectedIndex < 1)
        {
            return 1;
        }

        return selectedIndex > 5 ? 5 : selectedIndex;
    }

    /// <summary>
    /// Null when nothing is selected or the selected item is not a PreviewSlotItem.
    /// </summary>
    private PreviewSlotItem? GetSelectedPreviewSlot()
    {
        return PreviewSlotComboBox.SelectedItem as PreviewSlotItem;
    }

    private static string GetSettingsValue(DradeRen.Core.Settings.SettingsLoadResult settings, string key)
    {
        return settings.Values.TryGetValue(key, out var value) ? value : string.Empty;
    }

    private static string FormatYesNo(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// Ten keys give the first eight followed by ', ...'; an empty list gives (none).
    /// </summary>
    private static string FormatList(IReadOnlyList<string> values)
    {
        if (values.Count == 0)
        {
            return "(none)";
        }

        var preview = string.Join(", ", values.Take(8));
        return values.Count > 8 ? preview + ", ..." : preview;
    }

    /// <summary>
    /// Null, empty and whitespace-only values all print as (unknown).
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }

    /// <summary>
    /// Negative offsets print as (none); zero is printed as a real offset.
    /// </summary>
    private static string FormatOffset(long offset)
    {
        return offset < 0
            ? "(none)"
            : offset.ToString(CultureInfo.InvariantCulture);
    }

    private static string FormatSampleIndex(DREditLegacyOpenSampleComparison comparison)
    {
        return comparison.RequestedSampleIndex == comparison.NormalizedSampleIndex
            ? comparison.NormalizedSampleIndex.ToString(CultureInfo.InvariantCulture)
            : comparison.RequestedSampleIndex.ToString(CultureInfo.InvariantCulture)
              + " -> "
              + comparison.NormalizedSampleIndex.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Each Require* helper adds one to checks and, when its expectation fails, adds a failure
    /// naming the control. The remaining checks still run.
    /// </summary>
    private void RequireDisabled(string name, Button button, ref int checks, List<string> failures)
    {
        checks++;
        if (button.IsEnabled)
        {
            failures.Add($"{name} must remain disabled.");
        }
    }

    private void RequireCheckBoxDisabled(string name, CheckBox checkBox, ref int checks, List<string> failures)
    {
        checks++;
        if (checkBox.IsEnabled)
        {
            failures.Add($"{name} must remain disabled.");
        }
    }

    private void RequireCheckBoxUnchecked(string name, CheckBox checkBox, ref int checks, List<string> failures)
    {
        checks++;
        if (checkBox.IsChecked == true)
        {
            failures.Add($"{name} must remain unchecked.");
        }
    }

    private void RequireContent(string name, CheckBox checkBox, string expected, ref int checks, List<string> failures)
    {
        checks++;
        var content = checkBox.Content?.ToString() ?? string.Empty;
        if (content.IndexOf(expected, StringComparison.Ordinal) < 0)
        {
            failures.Add($"{name} content must contain '{expected}'.");
        }
    }

    /// <summary>
    /// The title match ignores case, unlike the ordinal text, content and placeholder checks.
    /// </summary>
    private void RequireInfoBar(string name, InfoBar infoBar, string expected, ref int checks, List<string> failures)
    {
        checks++;
        var title = infoBar.Title ?? string.Empty;
        if (title.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0)
        {
            failures.Add($"{name} title must contain '{expected}'.");
        }
    }

    private void RequireSelected(string name, ComboBox comboBox, ref int checks, List<string> failures)
    {
        checks++;
        if (comboBox.SelectedIndex < 0)
        {
            failures.Add($"{name} must have a selected sample.");
        }
    }

    private void RequirePlaceholder(string name, TextBox textBox, string expected, ref int checks, List<string> failures)
    {
        checks++;
        var placeholder = textBox.PlaceholderText ?? string.Empty;
        if (placeholder.IndexOf(expected, StringComparison.Ordinal) < 0)
        {
            failures.Add($"{name} placeholder must contain '{expected}'.");
        }
    }

    private void RequireTextContains(string name, TextBlock textBlock, string expected, ref int checks, List<string> failures)
    {
        checks++;
        var text = textBlock.Text ?? string.Empty;
        if (text.IndexOf(expected, StringComparison.Ordinal) < 0)
        {
            failures.Add($"{name} must contain '{expected}'.");
        }
    }

    private void RequireTextHasContent(string name, TextBlock textBlock, ref int checks, List<string> failures)
    {
        checks++;
        if (string.IsNullOrWhiteSpace(textBlock.Text))
        {
            failures.Add($"{name} must not be empty.");
        }
    }

    /// <summary>
    /// Counts as one check but can add up to five failures. With no safety state yet, it adds a
    /// single failure and skips the rest.
    /// </summary>
    private void RequireWinUiSafetyState(ref int checks, List<string> failures)
    {
        checks++;
        var state = currentWinUiSafetyState;
        if (state is null)
        {
            failures.Add("WinUI safety state must be available.");
            return;
        }

        if (state.WinUiSaveCommandCanExecute)
        {
            failures.Add("WinUI safety state must keep the Save command disabled.");
        }

        if (!state.WinUiSaveCommandMustRemainDisabled)
        {
            failures.Add("WinUI safety state must require the Save command to remain disabled.");
        }

        if (!state.RequiresFutureProductionWriteSwitch)
        {
            failures.Add("WinUI safety state must require a future production-write switch.");
        }

        if (!state.ProductionWritesDisabled)
        {
            failures.Add("WinUI safety state must keep production writes disabled.");
        }

        if (!state.RealInputDisabled)
        {
            failures.Add("WinUI safety state must keep real input disabled.");
        }
    }

    /// <summary>
    /// Wraps a slot so the combo box can show 'Group / Slot (WxH)' through ToString, while
    /// GetSelectedPreviewSlot can still reach the slot itself.
    /// </summary>
    private sealed class PreviewSlotItem(DREditSampleSlot slot)
    {
        public DREditSampleSlot Slot { get; } = slot;

        public override string ToString()
        {
            return $"{Slot.GroupName} / {Slot.SlotName} ({Slot.Width.ToString(CultureInfo.InvariantCulture)}x{Slot.Height.ToString(CultureInfo.InvariantCulture)})";
        }
    }
}
