/*
 * Holds one immutable sample slot record: group and slot identity, image size, RGB payload and
 * status text. The constructor turns null strings into empty strings and clamps negative sizes to
 * zero.
 */
namespace DradeRen.Core.DREdit;

public sealed class DREditSampleSlot
{
    public DREditSampleSlot(
        int groupId,
        string? groupName,
        int slotId,
        string? slotName,
        int width,
        int height,
        int rgbByteCount,
        bool hasImage,
        bool isKnownSlot,
        string? status,
        string? message,
        IReadOnlyList<byte>? rgbBytes = null)
    {
        // Copies the caller's bytes into a new array, so later changes to the caller's list do not
        // show up in RgbBytes. A null list becomes an empty array.
        var rgbArray = rgbBytes?.ToArray() ?? Array.Empty<byte>();
        GroupId = groupId;
        GroupName = groupName ?? string.Empty;
        SlotId = slotId;
        SlotName = slotName ?? string.Empty;
        Width = Math.Max(0, width);
        Height = Math.Max(0, height);
        // RgbByteCount is never below the real array length. For example, rgbByteCount 0 with 12
        // bytes gives 12, and -5 with no bytes gives 0.
        RgbByteCount = Math.Max(Math.Max(0, rgbByteCount), rgbArray.Length);
        HasImage = hasImage;
        IsKnownSlot = isKnownSlot;
        Status = status ?? string.Empty;
        Message = message ?? string.Empty;
        RgbBytes = rgbArray;
    }

    public int GroupId { get; }

    public string GroupName { get; }

    public int SlotId { get; }

    public string SlotName { get; }

    public int Width { get; }

    public int Height { get; }

    public int RgbByteCount { get; }

    public bool HasImage { get; }

    public bool IsKnownSlot { get; }

    public string Status { get; }

    public string Message { get; }

    public IReadOnlyList<byte> RgbBytes { get; }
}
