namespace DradeRen.Core.Line;

public sealed class LineFriendListEntry
{
    /// <summary>
    /// Creates a read-only LINE friend evidence entry.
    /// </summary>
    public LineFriendListEntry(string category, string name, string dedupeKey)
    {
        // Null values are stored as empty strings, so the properties are never null.
        Category = category ?? string.Empty;
        Name = name ?? string.Empty;
        DedupeKey = dedupeKey ?? string.Empty;
    }

    /// <summary>
    /// Captured display category, such as friend or group.
    /// </summary>
    public string Category { get; }

    /// <summary>
    /// Captured display name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Stable key used by LINE scan outputs to deduplicate captured entries.
    /// </summary>
    public string DedupeKey { get; }
}
