/*
 * These tests pin the readiness rules of the environment smoke matrix, which has eight required
 * keys. Every required case must pass without being skipped before the evidence is ready and the
 * capture/input gate may open. Missing, failed or skipped cases each get their own stop reason.
 * Asking for the gate early outranks all of them. Keys are trimmed and compared without case, and
 * the first duplicate wins. The evidence id follows case content, not order. The last three tests
 * check how a reading of the current machine prefills cases.
 */
using DradeRen.Core.EnvironmentChecks;
using Xunit;

namespace DradeRen.Core.Tests.EnvironmentChecks;

public class EnvironmentSmokeMatrixRulesTests
{
    private static readonly string[] RequiredKeys =
    {
        "dpi-100", "dpi-125", "dpi-150", "single-monitor", "multi-monitor", "standard-user", "administrator", "winui-route-smoke"
    };

    private readonly EnvironmentSmokeMatrixEvidenceService service = new();

    private static List<EnvironmentSmokeMatrixCase> AllPassed()
    {
        return RequiredKeys.Select(key => Case(key, passed: true)).ToList();
    }

    /// <summary>
    /// Every helper case is required and reuses its key as its label.
    /// </summary>
    private static EnvironmentSmokeMatrixCase Case(string key, bool passed, bool skipped = false, string note = "")
    {
        return new EnvironmentSmokeMatrixCase(key, key, "test", true, passed, skipped, note);
    }

    [Fact]
    public void AllRequiredCasesPassedMakesEvidenceReadyAndGatesEligible()
    {
        EnvironmentSmokeMatrixEvidence evidence = service.Evaluate(AllPassed());

        Assert.True(evidence.IsReady);
        Assert.True(evidence.MatrixComplete);
        Assert.False(evidence.CaptureInputGateMustRemainClosed);
        Assert.Equal(8, evidence.PassedRequiredCaseCount);
        Assert.Equal(string.Empty, evidence.StopReason);
    }

    [Theory]
    [InlineData("dpi-125", false, false, "environment-smoke-matrix-required-case-failed")]
    [InlineData("administrator", true, true, "environment-smoke-matrix-required-case-skipped")]
    [InlineData("multi-monitor", null, false, "environment-smoke-matrix-required-case-missing")]
    public void OneRequiredCaseNotCompleteBlocksTheMatrix(string key, bool? passed, bool skipped, string stopReason)
    {
        List<EnvironmentSmokeMatrixCase> cases = AllPassed();
        cases.RemoveAll(item => item.Key == key);
        if (passed is not null)
        {
            cases.Add(Case(key, passed.Value, skipped));
        }

        EnvironmentSmokeMatrixEvidence evidence = service.Evaluate(cases);

        Assert.False(evidence.IsReady);
        Assert.False(evidence.MatrixComplete);
        Assert.True(evidence.CaptureInputGateMustRemainClosed);
        Assert.Equal(stopReason, evidence.StopReason);
        // Seven of the eight required keys still pass in every row.
        Assert.Equal(7, evidence.PassedRequiredCaseCount);
        // A case both passed and skipped counts only as skipped.
        Assert.Equal(passed == true && skipped ? new[] { key } : Array.Empty<string>(), evidence.SkippedRequiredCaseKeys);
        Assert.Equal(passed == false ? new[] { key } : Array.Empty<string>(), evidence.FailedRequiredCaseKeys);
        // Each incomplete key is listed in exactly one of the skipped, failed or missing lists.
        Assert.Equal(passed is null ? new[] { key } : Array.Empty<string>(), evidence.MissingRequiredCaseKeys);
    }

    [Fact]
    public void GateRequestedBeforeTheMatrixIsCompleteIsTheTopStopReason()
    {
        // Seven keys are missing, yet the early gate request is still the reported stop reason.
        EnvironmentSmokeMatrixEvidence evidence = service.Evaluate(new[] { Case("dpi-100", true) }, captureGateRequested: true);

        Assert.False(evidence.IsReady);
        Assert.Equal("environment-smoke-matrix-gate-open-before-complete", evidence.StopReason);
        Assert.Equal(7, evidence.MissingRequiredCaseCount);
    }

    [Fact]
    public void KeysAreTrimmedAndMatchedWithoutCaseAndTheFirstDuplicateDecides()
    {
        List<EnvironmentSmokeMatrixCase> cases = AllPassed();
        cases.RemoveAll(item => item.Key == "dpi-100");
        // " DPI-100 " passes and is added before a failing "dpi-100". Readiness holds, so the
        // first entry decides, while Cases still keeps all nine entries.
        cases.Add(Case(" DPI-100 ", true));
        cases.Add(Case("dpi-100", false));

        EnvironmentSmokeMatrixEvidence evidence = service.Evaluate(cases);

        Assert.True(evidence.IsReady);
        Assert.Equal(9, evidence.Cases.Count);
    }

    [Fact]
    public void IdDependsOnCaseContentNotOrder()
    {
        List<EnvironmentSmokeMatrixCase> cases = AllPassed();
        string id = service.Evaluate(cases).EvidenceId;

        // The reversed order gives the same id, but changing one note gives a different one.
        Assert.Equal(id, service.Evaluate(Enumerable.Reverse(cases)).EvidenceId);
        cases[0] = Case(cases[0].Key, true, note: "changed");
        Assert.NotEqual(id, service.Evaluate(cases).EvidenceId);
    }

    [Fact]
    public void PrefillMarksOnlyObservedCasesAndKeepsEarlierPasses()
    {
        EnvironmentSmokeMatrixCurrentMachinePrefillService prefill = new();
        // The reading is 125% scaling at 120 DPI, two monitors, an elevated process and an
        // elevation reading that succeeded.
        CurrentMachineEnvironmentObservation observation = new(DateTimeOffset.UnixEpoch, 125, 120, 2, true, "test-probe", true);
        EnvironmentSmokeMatrixCase[] existing =
        {
            Case("dpi-100", true, note: "earlier"),
            Case("dpi-125", false, skipped: true)
        };

        IReadOnlyList<EnvironmentSmokeMatrixCase> cases = prefill.Prefill(existing, observation, markRouteSmoke: false);
        Dictionary<string, EnvironmentSmokeMatrixCase> byKey = cases.ToDictionary(item => item.Key);

        // The existing cases keep their order and come first. The newly observed multi-monitor and
        // administrator cases follow, with no single-monitor or standard-user case.
        Assert.Equal(new[] { "dpi-100", "dpi-125", "multi-monitor", "administrator" }, cases.Select(item => item.Key));
        Assert.True(byKey["dpi-100"].IsComplete);
        Assert.Equal("earlier", byKey["dpi-100"].Note);
        Assert.True(byKey["dpi-125"].IsComplete);
        // The skipped dpi-125 case is replaced by a completed one whose note gives the observed
        // scaling. The passed dpi-100 case keeps its earlier note.
        Assert.Contains("125%", byKey["dpi-125"].Note);
        Assert.True(byKey["multi-monitor"].IsRequired);
    }

    [Fact]
    public void PrefillMarksNothingForUnknownReadings()
    {
        EnvironmentSmokeMatrixCurrentMachinePrefillService prefill = new();
        // What the Win32 probe returns when every read fails, or a scaling outside the matrix.
        CurrentMachineEnvironmentObservation observation = new(DateTimeOffset.UnixEpoch, 175, 168, 0, false, "test-probe", false);

        // With no case to keep and nothing known, only the route smoke flag can add a case.
        Assert.Empty(prefill.Prefill(Array.Empty<EnvironmentSmokeMatrixCase>(), observation, markRouteSmoke: false));
        Assert.Equal(
            "winui-route-smoke",
            Assert.Single(prefill.Prefill(Array.Empty<EnvironmentSmokeMatrixCase>(), observation, markRouteSmoke: true)).Key);
    }

    [Fact]
    public void StandardUserIsMarkedOnlyWhenElevationWasRead()
    {
        EnvironmentSmokeMatrixCurrentMachinePrefillService prefill = new();
        // A reading of 100% at 96 DPI, one monitor and no elevation, with the elevation read
        // successfully.
        CurrentMachineEnvironmentObservation observation = new(DateTimeOffset.UnixEpoch, 100, 96, 1, false, "test-probe", true);

        Assert.Equal(
            new[] { "dpi-100", "single-monitor", "standard-user" },
            prefill.Prefill(Array.Empty<EnvironmentSmokeMatrixCase>(), observation, markRouteSmoke: false).Select(item => item.Key));
    }
}
