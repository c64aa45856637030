/*
 * Stands in for the real-input adapter and always refuses to send mouse or keyboard input. Execute
 * validates the request, counts the dry-run plan's steps and derives a deterministic evidence ID
 * from the request. It then returns a result with canSendRealInput and realInputSent false and
 * zero executed steps. The result carries one warning log entry that has the same evidence ID and
 * stop reason.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using DradeRen.Core.Diagnostics;

namespace DradeRen.Core.Run;

public sealed class DisabledRunRealInputAdapter : IRunRealInputAdapter
{
    /// <summary>
    /// The stop reason is shared by the log entry and the result, so both report the same cause.
    /// </summary>
    private const string StopReason = "run-real-execution-input-adapter-disabled";
    private const string SourceName = "RunRealInputAdapter";
    private const string EvidenceIdPrefix = "run-real-input-adapter-";

    public string AdapterName => nameof(DisabledRunRealInputAdapter);

    public RunRealInputAdapterResult Execute(RunRealInputAdapterRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var message = "Guarded Win32 input adapter is installed but disabled. No mouse or keyboard input was sent.";
        // These steps are reported as planned but never executed, so executedStepCount is always
        // 0.
        var plannedStepCount = request.DryRunPlan.Steps.Count;
        var evidenceId = CreateEvidenceId(
            request.SwitchEvidence.EvidenceId,
            request.DryRunPlan.Message,
            plannedStepCount,
            request.OperatorName);
        var logEntries = new[]
        {
            new ActionLogEntry(
                DateTimeOffset.UtcNow,
                ActionLogLevel.Warning,
                SourceName,
                "Block real input adapter",
                message,
                evidenceId,
                stopReason: StopReason)
        };

        return new RunRealInputAdapterResult(
            canSendRealInput: false,
            realInputSent: false,
            plannedStepCount: plannedStepCount,
            executedStepCount: 0,
            adapterName: AdapterName,
            message: message,
            logEntries: logEntries,
            evidenceId: evidenceId,
            stopReason: StopReason);
    }

    /// <summary>
    /// Joins the four values with '|', hashes the UTF-8 bytes with SHA-256 and appends the first 8
    /// hash bytes as 16 lowercase hex characters after the prefix. Identical requests therefore
    /// always yield the same ID. string.Join treats a null operator name as empty.
    /// </summary>
    private static string CreateEvidenceId(
        string switchEvidenceId,
        string dryRunMessage,
        int plannedStepCount,
        string operatorName)
    {
        var value = string.Join(
            "|",
            switchEvidenceId,
            dryRunMessage,
            plannedStepCount.ToString(CultureInfo.InvariantCulture),
            operatorName);

        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
        var builder = new StringBuilder(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);

        for (var index = 0; index < 8; index++)
        {
            builder.Append(bytes[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }
}
