/*
 * Covers how WinUISmokeTest.TryParse reads launch arguments. The --smoke-test switch, matched
 * without regard to case, turns smoke mode on. --smoke-result gives the result file either as
 * =path or as the next argument, which may be quoted.
 */
using Xunit;

namespace DradeRen.WinUI.Tests.Shell;

public sealed class WinUISmokeTestTests
{
    [Theory]
    [InlineData("--smoke-test --smoke-result=out/result.txt", "out/result.txt")]
    [InlineData("--SMOKE-TEST --smoke-result \"out dir/result.txt\"", "out dir/result.txt")]
    [InlineData("--smoke-result=first.txt --smoke-test --smoke-result=last.txt", "last.txt")]
    public void SmokeTestTakesTheResultPathInEitherForm(string launchArguments, string expected)
    {
        Assert.True(WinUISmokeTest.TryParse(launchArguments, out WinUISmokeTestOptions options));
        // ResultPath comes back as a full path, so relative input is resolved against the current
        // directory.
        Assert.Equal(Path.GetFullPath(expected), options.ResultPath);
    }

    [Theory]
    [InlineData("--smoke-test")]
    [InlineData("--smoke-test --smoke-result")]
    [InlineData("--smoke-test --smoke-result=")]
    public void SmokeTestWithoutAPathWritesBesideTheApp(string launchArguments)
    {
        Assert.True(WinUISmokeTest.TryParse(launchArguments, out WinUISmokeTestOptions options));
        // A missing or empty path falls back to a fixed file name in the app's base directory.
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "DradeRen.WinUI.smoke_result.txt"), options.ResultPath);
    }

    [Theory]
    [InlineData("")]
    [InlineData("--smoke-result=out/result.txt")]
    [InlineData("--smoke-tests")]
    public void WithoutSmokeTestTheAppRunsNormally(string launchArguments)
    {
        Assert.False(WinUISmokeTest.TryParse(launchArguments, out WinUISmokeTestOptions options));
        Assert.Equal(string.Empty, options.ResultPath);
    }
}
