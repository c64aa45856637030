/*
 * Carries the inputs for a production cutover readiness check: current pilot readiness and
 * comparison evidence, an optional loaded copy of each, and six boolean flags for bundle loading,
 * bundle review, rollback review and operator confirmation.
 */
namespace DradeRen.Core.Run;

public sealed class RunProductionCutoverReadinessRequest
{
    /// <summary>
    /// Every argument is stored exactly as passed, with no validation. The non-nullable current
    /// evidence parameters are only annotated, not checked for null. The instance cannot be changed
    /// after construction.
    /// </summary>
    public RunProductionCutoverReadinessRequest(
        RunPilotReadinessEvidence currentPilotReadinessEvidence,
        RunPilotReadinessEvidence? loadedPilotReadinessEvidence,
        RunPilotComparisonEvidence currentPilotComparisonEvidence,
        RunPilotComparisonEvidence? loadedPilotComparisonEvidence,
        bool pilotReadinessBundleLoaded,
        bool pilotComparisonBundleLoaded,
        bool pilotReadinessBundleReviewed,
        bool pilotComparisonBundleReviewed,
        bool productionRollbackReviewed,
        bool operatorConfirmed)
    {
        CurrentPilotReadinessEvidence = currentPilotReadinessEvidence;
        LoadedPilotReadinessEvidence = loadedPilotReadinessEvidence;
        CurrentPilotComparisonEvidence = currentPilotComparisonEvidence;
        LoadedPilotComparisonEvidence = loadedPilotComparisonEvidence;
        PilotReadinessBundleLoaded = pilotReadinessBundleLoaded;
        PilotComparisonBundleLoaded = pilotComparisonBundleLoaded;
        PilotReadinessBundleReviewed = pilotReadinessBundleReviewed;
        PilotComparisonBundleReviewed = pilotComparisonBundleReviewed;
        ProductionRollbackReviewed = productionRollbackReviewed;
        OperatorConfirmed = operatorConfirmed;
    }

    public RunPilotReadinessEvidence CurrentPilotReadinessEvidence { get; }

    /// <summary>
    /// Unlike the current evidence, this property may be null, so any code that reads it must
    /// handle null.
    /// </summary>
    public RunPilotReadinessEvidence? LoadedPilotReadinessEvidence { get; }

    public RunPilotComparisonEvidence CurrentPilotComparisonEvidence { get; }

    public RunPilotComparisonEvidence? LoadedPilotComparisonEvidence { get; }

    public bool PilotReadinessBundleLoaded { get; }

    public bool PilotComparisonBundleLoaded { get; }

    public bool PilotReadinessBundleReviewed { get; }

    public bool PilotComparisonBundleReviewed { get; }

    public bool ProductionRollbackReviewed { get; }

    public bool OperatorConfirmed { get; }
}
