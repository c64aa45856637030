/*
 * Declares combining loaded settings, a line dry run, capture parity gate evidence and environment
 * smoke matrix evidence into run readiness evidence.
 */
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Line;
using DradeRen.Core.Settings;

namespace DradeRen.Core.Run;

public interface IRunReadinessEvidenceService
{
    /// <summary>
    /// Both trailing flags default to false when omitted.
    /// </summary>
    RunReadinessEvidence Evaluate(
        SettingsLoadResult settings,
        LineDryRunResult lineDryRun,
        LineFriendCaptureParityGateEvidence captureParityGateEvidence,
        EnvironmentSmokeMatrixEvidence environmentSmokeMatrixEvidence,
        bool operatorReviewedDryRun = false,
        bool requestRealExecution = false);
}
