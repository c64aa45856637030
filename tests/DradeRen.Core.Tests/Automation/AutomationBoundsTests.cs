using DradeRen.Core.Automation;
using Xunit;

namespace DradeRen.Core.Tests.Automation;

public class AutomationBoundsTests
{
    private static readonly AutomationBounds Desktop = new(-1920, 0, 3840, 1080);

    [Theory]
    [InlineData(-1920, 0, 3840, 1080, true)]
    [InlineData(-8, -8, 1936, 1056, false)]
    [InlineData(1000, 500, 920, 580, true)]
    [InlineData(1000, 500, 921, 580, false)]
    [InlineData(-1921, 10, 100, 100, false)]
    public void ContainsBoundsOnlyWhenEveryEdgeIsInside(int left, int top, int width, int height, bool expected)
    {
        var window = new AutomationBounds(left, top, width, height);

        Assert.Equal(left + width, window.Right);
        Assert.Equal(top + height, window.Bottom);
        Assert.Equal(expected, Desktop.Contains(window));
    }

    [Theory]
    [InlineData(-1920, 0, true)]
    [InlineData(1919, 1079, true)]
    [InlineData(1920, 500, false)]
    [InlineData(0, 1080, false)]
    [InlineData(-1921, 0, false)]
    public void ContainsPointExcludesTheRightAndBottomEdges(int x, int y, bool expected)
    {
        Assert.Equal(expected, Desktop.Contains(new AutomationPoint(x, y)));
    }

    [Fact]
    public void OnlyPositiveSizesAreValid()
    {
        Assert.False(AutomationBounds.Empty.IsValid);
        Assert.False(new AutomationBounds(0, 0, 100, 0).IsValid);
        Assert.False(new AutomationBounds(0, 0, -5, 10).IsValid);
        Assert.True(new AutomationBounds(-8, -8, 1, 1).IsValid);
    }
}
