using System.Globalization;

namespace DradeRen.Core.Automation;

/// <summary>
/// A point in desktop pixels; with several monitors the coordinates can be negative.
/// </summary>
public readonly struct AutomationPoint
{
    public AutomationPoint(int x, int y)
    {
        X = x;
        Y = y;
    }

    public int X { get; }

    public int Y { get; }

    public override string ToString()
    {
        return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
    }
}
