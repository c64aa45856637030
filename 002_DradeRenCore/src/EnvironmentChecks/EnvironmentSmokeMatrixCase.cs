namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// One row of the environment smoke matrix: a DPI, monitor, permission or route condition and
/// whether the operator observed it passing.
/// </summary>
public sealed class EnvironmentSmokeMatrixCase
{
    public EnvironmentSmokeMatrixCase(
        string key,
        string displayName,
        string category,
        bool isRequired,
        bool passed,
        bool skipped,
        string note)
    {
        Key = key ?? string.Empty;
        DisplayName = displayName ?? string.Empty;
        Category = category ?? string.Empty;
        IsRequired = isRequired;
        Passed = passed;
        Skipped = skipped;
        Note = note ?? string.Empty;
    }

    public string Key { get; }

    public string DisplayName { get; }

    public string Category { get; }

    public bool IsRequired { get; }

    public bool Passed { get; }

    public bool Skipped { get; }

    public string Note { get; }

    /// <summary>
    /// A skipped case is never complete, even when it is also marked passed.
    /// </summary>
    public bool IsComplete => Passed && !Skipped;
}
