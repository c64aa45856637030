namespace DradeRen.Core.Tests.DREdit;

/// <summary>
/// Writes sample files in the layout the sample evidence service reads: big-endian
/// [group id][length] records holding [slot id][length][width][height][RGB bytes] slots.
/// </summary>
internal static class DREditSampleFiles
{
    public static readonly byte[] A01Rgb = { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120 };

    /// <summary>Group 101 holds A01 (2x2 image) and A02 (empty); group 102 holds B01 (1x1 image).</summary>
    public static byte[] Build()
    {
        return Concat(
            Group(101, Concat(Slot(11, 2, 2, A01Rgb), Slot(112, 0, 0, Array.Empty<byte>()))),
            Group(102, Slot(1, 1, 1, new byte[] { 1, 2, 3 })));
    }

    public static string CreateRoot()
    {
        var root = Path.Combine(Path.GetTempPath(), "dredit-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "Sys"));
        return root;
    }

    public static string WriteSample(string root, byte[] bytes, string fileName = "DR_Sample_1.dat")
    {
        var path = Path.Combine(root, "Sys", fileName);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    private static byte[] Group(int groupId, byte[] payload)
    {
        return Concat(Int32(groupId), Int32(payload.Length), payload);
    }

    private static byte[] Slot(int slotId, int width, int height, byte[] rgb)
    {
        return Concat(Int32(slotId), Int32(8 + rgb.Length), Int32(width), Int32(height), rgb);
    }

    private static byte[] Int32(int value)
    {
        return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }

    private static byte[] Concat(params byte[][] parts)
    {
        return parts.SelectMany(part => part).ToArray();
    }
}
