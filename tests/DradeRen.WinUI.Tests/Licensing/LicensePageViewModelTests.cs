/*
 * Tests the licence page's view-model against a per-test data folder and, for registration, a real
 * stub licence server run as a child process. The constructor points XDG_DATA_HOME at a new
 * temporary directory and clears the server-URL variable, and Dispose restores both values and
 * deletes the directory. These are process-wide environment variables, so the class belongs to a
 * collection that xUnit runs without parallelism. The registration test picks a free loopback
 * port, starts the stub with dotnet run, waits for its listening line, points the server URL at
 * that port, and kills the process tree when it is done.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using DradeRen.Core.Licensing;
using DradeRen.WinUI.Localization;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.Licensing;

/// <summary>
/// DisableParallelization keeps the classes in this collection from running alongside other tests,
/// because each one changes environment variables that the whole test process shares.
/// </summary>
[CollectionDefinition(nameof(LicenceEnvironmentCollection), DisableParallelization = true)]
public sealed class LicenceEnvironmentCollection
{
}

/// <summary>
/// The page's licence job through its view-model. Each test gives the user data folder
/// (XDG_DATA_HOME, where LocalApplicationData points here) a fresh directory, so the machine has
/// no licence and no trial record yet.
/// </summary>
[Collection(nameof(LicenceEnvironmentCollection))]
public sealed class LicensePageViewModelTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor overwrites these variables, so Dispose can put
    /// back the values the process had. Null means the variable was unset, and it is restored as
    /// unset.
    /// </summary>
    private readonly string? originalDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string? originalServerUrl = Environment.GetEnvironmentVariable(AgtLicenseConstants.ServerUrlEnvironmentVariable);
    /// <summary>
    /// A new GUID per test instance gives each test its own folder. Dispose checks that the folder
    /// exists before deleting it, because nothing in this class creates it.
    /// </summary>
    private readonly string dataHome = Path.Combine(Path.GetTempPath(), "agt-license-vm-" + Guid.NewGuid().ToString("N"));

    public LicensePageViewModelTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.dataHome);
        // Cleared so that a value inherited from the machine cannot reach a server. The
        // registration test sets its own address.
        Environment.SetEnvironmentVariable(AgtLicenseConstants.ServerUrlEnvironmentVariable, null);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.originalDataHome);
        Environment.SetEnvironmentVariable(AgtLicenseConstants.ServerUrlEnvironmentVariable, this.originalServerUrl);
        if (Directory.Exists(this.dataHome))
        {
            Directory.Delete(this.dataHome, true);
        }
    }

    [Fact]
    public async Task Refresh_OnAFreshMachine_ShowsTrial()
    {
        var viewModel = new LicensePageViewModel();

        await viewModel.RefreshAsync();

        Assert.Equal(LocalizedStrings.Get("License.Mode.Trial", "Trial"), viewModel.ModeText);
        Assert.Equal(
            string.Format(LocalizedStrings.Get("License.Dynamic.TrialDaysRemaining", "{0} day(s) remaining"), AgtLicenseConstants.TrialDays),
            viewModel.TrialText);
        // The licence path comes from the redirected data folder, so it must sit under this test's
        // directory.
        Assert.StartsWith(this.dataHome, viewModel.LicenseFilePath);
        Assert.Equal(InfoBarSeverity.Informational, viewModel.InfoSeverity);
        Assert.False(viewModel.CanUnregister);
    }

    [Fact]
    public async Task Register_AgainstTheStandInServer_IsRefusedWithTheServersMessage()
    {
        int port = GetFreeLoopbackPort();
        using Process server = await StartStandInServerAsync(port);
        try
        {
            Environment.SetEnvironmentVariable(
                AgtLicenseConstants.ServerUrlEnvironmentVariable,
                $"http://{IPAddress.Loopback}:{port}/");
            var viewModel = new LicensePageViewModel();
            await viewModel.RefreshAsync();
            viewModel.SerialInput = "1234-5678 1234-5678 1234-5678 1234-5678 1234-5678";

            await viewModel.RegisterAsync();

            Assert.Equal("找不到此序號，或此序號目前不能啟用。", viewModel.InfoMessage);
            Assert.Equal(InfoBarSeverity.Error, viewModel.InfoSeverity);
            Assert.False(viewModel.Status!.IsActivated);
            // A refused registration must leave no licence file behind. The path resolves under
            // this test's data folder.
            Assert.False(File.Exists(AgtLicenseConstants.LicenseFilePath));
        }
        finally
        {
            // Kills the whole process tree, so the program that dotnet run launched ends along
            // with the dotnet host.
            server.Kill(entireProcessTree: true);
        }
    }

    [Fact]
    public async Task Register_WithAMalformedSerial_ShowsTheSerialErrorWithoutCallingTheServer()
    {
        // No server address is set: any call to the server would fail with the setting's message.
        var viewModel = new LicensePageViewModel { SerialInput = "1234-5678" };

        await viewModel.RegisterAsync();

        Assert.Equal("序號長度不正確，請確認是否完整貼上。", viewModel.InfoMessage);
        Assert.Equal(InfoBarSeverity.Error, viewModel.InfoSeverity);
    }

    /// <summary>
    /// Binding to port 0 lets the operating system pick an unused loopback port. The listener is
    /// stopped at once so the stub can bind the same number.
    /// </summary>
    private static int GetFreeLoopbackPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Runs stubs/AgtLicenseServerStub.cs as the README starts it and waits for its listening line.
    /// </summary>
    private async Task<Process> StartStandInServerAsync(int port)
    {
        string root = AppContext.BaseDirectory;
        // Walks up from the test output folder until it finds a directory holding
        // stubs/AgtLicenseServerStub.cs. GetDirectoryName returns null once the filesystem root is
        // passed, and that ends the search with an exception.
        while (!File.Exists(Path.Combine(root, "stubs", "AgtLicenseServerStub.cs")))
        {
            root = Path.GetDirectoryName(root) ?? throw new InvalidOperationException("stubs/AgtLicenseServerStub.cs not found.");
        }

        var startInfo = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = root,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        // Builds the command dotnet run stubs/AgtLicenseServerStub.cs -- <port>, where the
        // arguments after -- go to the stub rather than to dotnet.
        startInfo.ArgumentList.Add("run");
        startInfo.ArgumentList.Add(Path.Combine("stubs", "AgtLicenseServerStub.cs"));
        startInfo.ArgumentList.Add("--");
        startInfo.ArgumentList.Add(port.ToString());
        // The stand-in's build cache follows the user's own data folder, not this test's.
        if (this.originalDataHome is null)
        {
            startInfo.Environment.Remove("XDG_DATA_HOME");
        }
        else
        {
            startInfo.Environment["XDG_DATA_HOME"] = this.originalDataHome;
        }

        Process process = Process.Start(startInfo)!;
        // Standard error is redirected but never read by the test. Reading it asynchronously keeps
        // its pipe drained, so the child cannot stall on a full buffer.
        process.BeginErrorReadLine();
        // The limit also covers the build that dotnet run does before the stub starts. If no
        // listening line arrives in time, ReadLineAsync throws OperationCanceledException.
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(3));
        while (true)
        {
            string? line = await process.StandardOutput.ReadLineAsync(timeout.Token);
            // Null means standard output has closed, so the process exited without ever listening.
            if (line is null)
            {
                throw new InvalidOperationException("The licence server stand-in stopped before listening.");
            }

            // Any line containing listening, in any letter case, counts as ready. Earlier lines,
            // such as build output, are skipped.
            if (line.Contains("listening", StringComparison.OrdinalIgnoreCase))
            {
                return process;
            }
        }
    }
}
