using System.Globalization;

namespace DradeRen.Core.Automation;

/// <summary>
/// A screen rectangle in desktop pixels. Right and Bottom are exclusive edges, as in a Win32 RECT;
/// a rectangle is valid only when its width and height are both positive.
/// </summary>
public sealed class AutomationBounds
{
    public static readonly AutomationBounds Empty = new(0, 0, 0, 0);

    public AutomationBounds(int left, int top, int width, int height)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
    }

    public int Left { get; }

    public int Top { get; }

    public int Width { get; }

    public int Height { get; }

    public int Right => Left + Width;

    public int Bottom => Top + Height;

    public bool IsValid => Width > 0 && Height > 0;

    /// <summary>
    /// True when the other rectangle lies wholly inside this one; touching edges count as inside.
    /// </summary>
    public bool Contains(AutomationBounds other)
    {
        return other is not null
            && other.Left >= Left
            && other.Top >= Top
            && other.Right <= Right
            && other.Bottom <= Bottom;
    }

    /// <summary>
    /// True when the point is on a pixel of this rectangle, so Right and Bottom themselves are
    /// outside.
    /// </summary>
    public bool Contains(AutomationPoint point)
    {
        return point.X >= Left && point.X < Right && point.Y >= Top && point.Y < Bottom;
    }

    public override string ToString()
    {
        return string.Format(CultureInfo.InvariantCulture, "x={0}, y={1}, width={2}, height={3}", Left, Top, Width, Height);
    }
}
