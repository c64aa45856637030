/*
 * Captures a rectangle of the screen into an in-memory 32-bit BMP file through GDI. Capture first
 * rejects invalid or oversized bounds, then obtains the screen DC, a compatible memory DC and a
 * bitmap. It copies pixels with BitBlt, reads them back top-down with GetDIBits and wraps them
 * with BuildBitmapBytes. Each failing Win32 step returns its own stop reason, and the finally
 * block frees whatever GDI objects were obtained.
 */
using System.Runtime.InteropServices;
using DradeRen.Core.Automation;

namespace DradeRen.Core.Screen;

public sealed class Win32ScreenImageCaptureProvider : IScreenImageCaptureProvider
{
    /// <summary>
    /// These are raster-operation codes for BitBlt. Their bits don't overlap, so the sum passed
    /// below equals a bitwise OR.
    /// </summary>
    private const int Srccopy = 0x00CC0020;
    private const int Captureblt = 0x40000000;
    /// <summary>
    /// Both values are zero: one is the color-usage argument for GetDIBits and the other marks
    /// uncompressed pixels in the header.
    /// </summary>
    private const uint DibRgbColors = 0;
    private const uint BiRgb = 0;
    /// <summary>
    /// The 14-byte file header plus the 40-byte info header give the 54-byte offset where pixel
    /// data starts.
    /// </summary>
    private const int BitmapFileHeaderSize = 14;
    private const int BitmapInfoHeaderSize = 40;
    private const int BitmapHeaderSize = 54;
    /// <summary>
    /// At 32 bits per pixel, every row is width*4 bytes and needs no padding.
    /// </summary>
    private const int BytesPerPixel = 4;
    /// <summary>
    /// This caps width*height. At 4 bytes per pixel the buffer stays at or below 80,000,000 bytes,
    /// so the checked int conversion below cannot overflow.
    /// </summary>
    private const long MaxCapturePixels = 20000000;
    /// <summary>
    /// SelectObject's error value, which is treated as failure alongside zero.
    /// </summary>
    private static readonly nint InvalidGdiHandle = new nint(-1);

    public ScreenImageCaptureResult Capture(AutomationBounds bounds)
    {
        if (bounds is null || !bounds.IsValid)
        {
            return CreateFailure(
                "capture-bounds-unavailable",
                "No valid bounds were available for screenshot image capture.");
        }

        // The product is computed in long so it can't overflow before the limit check; for
        // example, 1920x1080 gives 2,073,600 pixels and 8,294,400 pixel bytes. The <= 0 test
        // rejects empty products.
        var pixelCount = (long)bounds.Width * bounds.Height;
        if (pixelCount <= 0 || pixelCount > MaxCapturePixels)
        {
            return CreateFailure(
                "capture-bounds-too-large",
                $"Capture bounds {bounds} exceed the safe screenshot byte limit.");
        }

        // Each handle starts at zero so the finally block can tell which ones were obtained and
        // must be released.
        var screenDc = nint.Zero;
        var memoryDc = nint.Zero;
        var bitmap = nint.Zero;
        var originalBitmap = nint.Zero;

        try
        {
            // A null window handle returns the DC for the whole screen, so the bounds are treated
            // as screen coordinates.
            screenDc = GetDC(nint.Zero);
            if (screenDc == nint.Zero)
            {
                return CreateLastErrorFailure(
                    "screen-dc-unavailable",
                    "Windows did not provide a desktop device context.");
            }

            memoryDc = CreateCompatibleDC(screenDc);
            if (memoryDc == nint.Zero)
            {
                return CreateLastErrorFailure(
                    "screen-memory-dc-unavailable",
                    "Windows did not provide a compatible memory device context.");
            }

            // The bitmap is made compatible with the screen DC because a fresh memory DC only
            // holds a monochrome bitmap.
            bitmap = CreateCompatibleBitmap(screenDc, bounds.Width, bounds.Height);
            if (bitmap == nint.Zero)
            {
                return CreateLastErrorFailure(
                    "screen-bitmap-unavailable",
                    "Windows did not provide a compatible screenshot bitmap.");
            }

            // The previous bitmap is kept so the finally block can reselect it before the capture
            // bitmap is deleted.
            originalBitmap = SelectObject(memoryDc, bitmap);
            if (originalBitmap == nint.Zero || originalBitmap == InvalidGdiHandle)
            {
                return CreateLastErrorFailure(
                    "screen-bitmap-select-failed",
                    "The screenshot bitmap could not be selected for capture.");
            }

            var copied = BitBlt(
                memoryDc,
                0,
                0,
                bounds.Width,
                bounds.Height,
                screenDc,
                bounds.Left,
                bounds.Top,
                Srccopy + Captureblt);
            if (!copied)
            {
                return CreateLastErrorFailure(
                    "screen-bitblt-failed",
                    $"Windows could not copy screenshot pixels from bounds {bounds}.");
            }

            var pixelByteCount = checked((int)(pixelCount * BytesPerPixel));
            var pixelBytes = new byte[pixelByteCount];
            // A negative height requests top-down rows, matching the negative height written into
            // the BMP header, so rows need no flipping.
            var bitmapInfo = new BitmapInfo
            {
                Header = new BitmapInfoHeader
                {
                    Size = (uint)Marshal.SizeOf<BitmapInfoHeader>(),
                    Width = bounds.Width,
                    Height = -bounds.Height,
                    Planes = 1,
                    BitCount = (ushort)(BytesPerPixel * 8),
                    Compression = BiRgb,
                    SizeImage = (uint)pixelBytes.Length
                }
            };

            // GetDIBits returns the number of scan lines copied, and zero is treated as failure.
            var rowCount = GetDIBits(
                memoryDc,
                bitmap,
                0,
                (uint)bounds.Height,
                pixelBytes,
                ref bitmapInfo,
                DibRgbColors);
            if (rowCount == 0)
            {
                return CreateLastErrorFailure(
                    "screen-dibits-failed",
                    "Windows could not read screenshot bitmap pixels.");
            }

            var bitmapBytes = BuildBitmapBytes(bounds.Width, bounds.Height, pixelBytes);
            return new ScreenImageCaptureResult(
                true,
                bitmapBytes,
                $"Captured {bitmapBytes.Length} BMP byte(s) from bounds {bounds}.",
                "image/bmp",
                "bmp"
            );
        }
        catch (Exception ex)
        {
            // Exceptions, including overflow from checked conversions, become a failure without a
            // Win32 error code.
            return CreateFailure("screen-capture-exception", "Screenshot capture failed: " + ex.Message);
        }
        finally
        {
            // The original bitmap is restored before the capture bitmap is deleted, so nothing is
            // deleted while still selected. Then the memory DC is deleted and the screen DC
            // released, on every return path.
            if (originalBitmap != nint.Zero && originalBitmap != InvalidGdiHandle && memoryDc != nint.Zero)
            {
                SelectObject(memoryDc, originalBitmap);
            }

            if (bitmap != nint.Zero)
            {
                DeleteObject(bitmap);
            }

            if (memoryDc != nint.Zero)
            {
                DeleteDC(memoryDc);
            }

            if (screenDc != nint.Zero)
            {
                ReleaseDC(nint.Zero, screenDc);
            }
        }
    }

    /// <summary>
    /// Writes the 54-byte header in little-endian order and appends the pixels. Unwritten fields,
    /// such as the reserved bytes, resolution and palette counts, stay zero.
    /// </summary>
    private static byte[] BuildBitmapBytes(int width, int height, byte[] pixelBytes)
    {
        var fileSize = checked(BitmapHeaderSize + pixelBytes.Length);
        var bytes = new byte[fileSize];

        bytes[0] = 0x42;
        bytes[1] = 0x4D;
        // The file size goes at offset 2 and the pixel offset at offset 10; for example, 1920x1080
        // gives 8,294,454 and 54.
        WriteInt32LittleEndian(bytes, 2, fileSize);
        WriteInt32LittleEndian(bytes, 10, BitmapHeaderSize);

        // The info header holds its own size, the width, a negative height for top-down rows, one
        // plane, 32 bits, no compression and the pixel byte count.
        WriteInt32LittleEndian(bytes, BitmapFileHeaderSize, BitmapInfoHeaderSize);
        WriteInt32LittleEndian(bytes, 18, width);
        WriteInt32LittleEndian(bytes, 22, -height);
        WriteUInt16LittleEndian(bytes, 26, 1);
        WriteUInt16LittleEndian(bytes, 28, 32);
        WriteInt32LittleEndian(bytes, 30, 0);
        WriteInt32LittleEndian(bytes, 34, pixelBytes.Length);

        Buffer.BlockCopy(pixelBytes, 0, bytes, BitmapHeaderSize, pixelBytes.Length);
        return bytes;
    }

    /// <summary>
    /// This must run right after the failing call, because GetLastWin32Error reflects the latest
    /// SetLastError import. A code of 0 leaves the message unchanged.
    /// </summary>
    private static ScreenImageCaptureResult CreateLastErrorFailure(string stopReason, string message)
    {
        var errorCode = Marshal.GetLastWin32Error();
        var detail = errorCode == 0 ? message : message + " Win32 error " + errorCode + ".";
        return CreateFailure(stopReason, detail);
    }

    private static ScreenImageCaptureResult CreateFailure(string stopReason, string message)
    {
        return new ScreenImageCaptureResult(false, null, message, "", "", stopReason);
    }

    /// <summary>
    /// Writes the lowest byte first, so negative heights come out in two's complement.
    /// </summary>
    private static void WriteInt32LittleEndian(byte[] buffer, int offset, int value)
    {
        buffer[offset] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
        buffer[offset + 2] = (byte)(value >> 16);
        buffer[offset + 3] = (byte)(value >> 24);
    }

    private static void WriteUInt16LittleEndian(byte[] buffer, int offset, ushort value)
    {
        buffer[offset] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
    }

    /// <summary>
    /// SetLastError = true lets CreateLastErrorFailure read the error code after a failing call.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern nint GetDC(nint hWnd);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(nint hWnd, nint hDc);

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern nint CreateCompatibleDC(nint hDc);

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern bool DeleteDC(nint hDc);

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern nint CreateCompatibleBitmap(nint hDc, int width, int height);

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern nint SelectObject(nint hDc, nint hObject);

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern bool DeleteObject(nint hObject);

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern bool BitBlt(
        nint destinationDc,
        int x,
        int y,
        int width,
        int height,
        nint sourceDc,
        int sourceX,
        int sourceY,
        int rasterOperation);

    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern int GetDIBits(
        nint hDc,
        nint bitmap,
        uint startScan,
        uint scanLines,
        byte[] bits,
        ref BitmapInfo bitmapInfo,
        uint usage);

    /// <summary>
    /// The header is followed by one color entry, which 32-bit uncompressed reads leave unused.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct BitmapInfo
    {
        public BitmapInfoHeader Header;
        public uint Colors;
    }

    /// <summary>
    /// Size comes from Marshal.SizeOf, so GetDIBits sees the 40-byte header length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct BitmapInfoHeader
    {
        public uint Size;
        public int Width;
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public uint Compression;
        public uint SizeImage;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public uint ClrUsed;
        public uint ClrImportant;
    }
}
