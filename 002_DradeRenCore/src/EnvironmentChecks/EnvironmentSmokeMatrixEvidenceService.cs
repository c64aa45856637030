/*
 * Decides whether a set of manually recorded smoke cases covers a fixed list of eight required
 * environment checks. The checks are grouped as three DPI scales, two monitor layouts, two
 * permission levels and one route smoke. Evaluate normalizes keys, keeps the first case per key,
 * and derives per-group completeness, counts and key lists. It then picks one stop reason and
 * hashes the inputs into a deterministic EvidenceId. The capture and input gates must stay closed
 * until the whole matrix is complete, and asking for either gate earlier blocks the evidence.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// Creates manual environment smoke matrix evidence and capture/input gate blockers.
/// </summary>
public sealed class EnvironmentSmokeMatrixEvidenceService : IEnvironmentSmokeMatrixEvidenceService
{
    /// <summary>
    /// Group membership drives the per-group flags. Through AllRequiredCaseKeys it also drives the
    /// missing-key list, the required count of eight, and the row order the file service uses when
    /// saving.
    /// </summary>
    private static readonly string[] DpiCaseKeys = { "dpi-100", "dpi-125", "dpi-150" };
    private static readonly string[] MonitorCaseKeys = { "single-monitor", "multi-monitor" };
    private static readonly string[] PermissionCaseKeys = { "standard-user", "administrator" };
    private static readonly string[] RouteCaseKeys = { "winui-route-smoke" };
    private static readonly string[] AllRequiredCaseKeys = DpiCaseKeys
        .Concat(MonitorCaseKeys)
        .Concat(PermissionCaseKeys)
        .Concat(RouteCaseKeys)
        .ToArray();

    /// <inheritdoc />
    public IReadOnlyList<string> RequiredCaseKeys => AllRequiredCaseKeys;

    /// <inheritdoc />
    public EnvironmentSmokeMatrixEvidence Evaluate(
        IEnumerable<EnvironmentSmokeMatrixCase> cases,
        bool captureGateRequested = false,
        bool inputGateRequested = false)
    {
        // A null sequence counts as empty, and null items are dropped. Keys are trimmed and
        // lowercased, so " DPI-100 " matches "dpi-100". Duplicate keys remain in submitted and in
        // the id input.
        IReadOnlyList<EnvironmentSmokeMatrixCase> submitted = (cases ?? Array.Empty<EnvironmentSmokeMatrixCase>())
            .Where(item => item is not null)
            .Select(NormalizeCase)
            .ToArray();

        // When a key is submitted more than once, only its first occurrence is judged.
        IReadOnlyDictionary<string, EnvironmentSmokeMatrixCase> casesByKey = submitted
            .GroupBy(item => item.Key, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        IReadOnlyList<string> missingRequiredCaseKeys = AllRequiredCaseKeys
            .Where(key => !casesByKey.ContainsKey(key))
            .ToArray();

        IReadOnlyList<EnvironmentSmokeMatrixCase> requiredCases = AllRequiredCaseKeys
            .Where(casesByKey.ContainsKey)
            .Select(key => casesByKey[key])
            .ToArray();

        // A skipped case is never counted as failed, even when Passed is false, and a case marked
        // both passed and skipped counts as skipped.
        IReadOnlyList<string> failedRequiredCaseKeys = requiredCases
            .Where(item => !item.Passed && !item.Skipped)
            .Select(item => item.Key)
            .ToArray();
        IReadOnlyList<string> skippedRequiredCaseKeys = requiredCases
            .Where(item => item.Skipped)
            .Select(item => item.Key)
            .ToArray();

        // The passed count relies on each case's IsComplete rather than on Passed alone.
        int passedRequiredCaseCount = requiredCases.Count(item => item.IsComplete);
        int skippedRequiredCaseCount = skippedRequiredCaseKeys.Count;
        int failedRequiredCaseCount = failedRequiredCaseKeys.Count;

        bool dpiMatrixComplete = AllComplete(casesByKey, DpiCaseKeys);
        bool monitorMatrixComplete = AllComplete(casesByKey, MonitorCaseKeys);
        bool permissionMatrixComplete = AllComplete(casesByKey, PermissionCaseKeys);
        bool routeSmokeComplete = AllComplete(casesByKey, RouteCaseKeys);
        // For example, all eight cases present with one skipped gives zero missing and one
        // skipped, so matrixComplete is false.
        bool matrixComplete = missingRequiredCaseKeys.Count == 0
            && skippedRequiredCaseCount == 0
            && failedRequiredCaseCount == 0
            && dpiMatrixComplete
            && monitorMatrixComplete
            && permissionMatrixComplete
            && routeSmokeComplete;

        // Requesting a gate is an error only while the matrix is incomplete; once the matrix is
        // complete, the requests are recorded and allowed.
        bool gateRequestedBeforeMatrix = !matrixComplete && (captureGateRequested || inputGateRequested);
        bool captureInputGateMustRemainClosed = !matrixComplete;
        string stopReason = GetStopReason(
            gateRequestedBeforeMatrix,
            missingRequiredCaseKeys.Count,
            skippedRequiredCaseCount,
            failedRequiredCaseCount);

        // Readiness depends only on the stop reason, so GetReadyMessage chooses between the
        // read-only text and the cutover text from the gate-closed flag.
        bool isReady = string.IsNullOrWhiteSpace(stopReason);
        string message = isReady
            ? GetReadyMessage(captureInputGateMustRemainClosed)
            : $"Environment smoke matrix evidence is blocked: {stopReason}.";

        // The id hashes readiness, stop reason, completeness, both gate flags, each case's key,
        // pass, skip and note (sorted by key), and the missing keys. Display name, category and
        // IsRequired do not affect it, and reordering cases with distinct keys leaves it
        // unchanged.
        return new EnvironmentSmokeMatrixEvidence(
            isReady,
            matrixComplete,
            dpiMatrixComplete,
            monitorMatrixComplete,
            permissionMatrixComplete,
            routeSmokeComplete,
            captureGateRequested,
            inputGateRequested,
            captureInputGateMustRemainClosed,
            AllRequiredCaseKeys.Length,
            passedRequiredCaseCount,
            failedRequiredCaseCount,
            skippedRequiredCaseCount,
            missingRequiredCaseKeys.Count,
            submitted,
            missingRequiredCaseKeys,
            failedRequiredCaseKeys,
            skippedRequiredCaseKeys,
            message,
            CreateEvidenceId(isReady, stopReason, matrixComplete, captureGateRequested, inputGateRequested, string.Join("|", submitted.OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase).Select(item => $"{item.Key}:{item.Passed}:{item.Skipped}:{item.Note}")), string.Join(",", missingRequiredCaseKeys)),
            stopReason);
    }

    private static EnvironmentSmokeMatrixCase NormalizeCase(EnvironmentSmokeMatrixCase item)
    {
        return new EnvironmentSmokeMatrixCase(
            NormalizeKey(item.Key),
            item.DisplayName,
            item.Category,
            item.IsRequired,
            item.Passed,
            item.Skipped,
            item.Note);
    }

    private static string NormalizeKey(string? key)
    {
        // Null keys become empty strings, which never match a required key.
        return (key ?? string.Empty).Trim().ToLowerInvariant();
    }

    private static bool AllComplete(
        IReadOnlyDictionary<string, EnvironmentSmokeMatrixCase> casesByKey,
        IEnumerable<string> requiredKeys)
    {
        foreach (string key in requiredKeys)
        {
            // A group is complete only when each of its keys is present and that case reports
            // IsComplete.
            if (!casesByKey.TryGetValue(key, out EnvironmentSmokeMatrixCase? item) || !item.IsComplete)
            {
                return false;
            }
        }

        return true;
    }

    private static string GetStopReason(
        bool gateRequestedBeforeMatrix,
        int missingRequiredCaseCount,
        int skippedRequiredCaseCount,
        int failedRequiredCaseCount)
    {
        // The checks run in priority order and the first match wins. With two missing cases and
        // one failed case, the reason is the missing-case one, and a premature gate request
        // outranks all of them.
        if (gateRequestedBeforeMatrix)
        {
            return "environment-smoke-matrix-gate-open-before-complete";
        }

        if (missingRequiredCaseCount > 0)
        {
            return "environment-smoke-matrix-required-case-missing";
        }

        if (skippedRequiredCaseCount > 0)
        {
            return "environment-smoke-matrix-required-case-skipped";
        }

        if (failedRequiredCaseCount > 0)
        {
            return "environment-smoke-matrix-required-case-failed";
        }

        return string.Empty;
    }

    private static string GetReadyMessage(bool captureInputGateMustRemainClosed)
    {
        if (captureInputGateMustRemainClosed)
        {
            return "Environment smoke matrix evidence passed for read-only migration; capture and input gates must remain closed.";
        }

        return "Environment smoke matrix evidence passed; capture and input gates are eligible for cutover review.";
    }

    private static string CreateEvidenceId(params object[] parts)
    {
        // Each part is converted with the invariant culture, so booleans become True or False and
        // nulls become empty, and the parts are then joined with pipes.
        string joined = string.Join("|", parts.Select(part => Convert.ToString(part, CultureInfo.InvariantCulture) ?? string.Empty));
        byte[] bytes = Encoding.UTF8.GetBytes(joined);
        using SHA256 sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash(bytes);

        // Only the first eight hash bytes are kept, each written as two lowercase hex digits,
        // giving the prefix followed by 16 characters.
        StringBuilder builder = new("environment-smoke-matrix-", 18 + 32);
        for (int index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }
}
