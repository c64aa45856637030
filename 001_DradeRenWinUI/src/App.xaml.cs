/*
 * Starts the app in one of three modes chosen from its arguments: an environment-evidence command
 * that exits at once, a smoke test that writes named checkpoints and exits with the test's result
 * code, or a normal interactive launch. Smoke options come from the process command line in the
 * constructor, or else from the launch arguments in OnLaunched. In smoke mode, startup failures
 * are written out and turned into an exit code instead of being rethrown.
 */
using System;
using DradeRen.WinUI.Localization;
using Microsoft.UI.Xaml;

namespace DradeRen.WinUI
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application
    {
        private Window window;
        private readonly WinUISmokeTestOptions smokeTestOptions;

        /// <summary>
        /// Set in OnLaunched once the window is created, and null before that.
        /// </summary>
        public static Window MainWindow { get; private set; }

        public App()
        {
            // Checked before any XAML initialization, so this command exits without creating the
            // application's resources or window.
            if (WinUIEnvironmentEvidenceCommand.TryRunFromCommandLine(out int exitCode))
            {
                Environment.Exit(exitCode);
            }

            if (WinUISmokeTest.TryParseCommandLine(out WinUISmokeTestOptions parsedOptions))
            {
                smokeTestOptions = parsedOptions;
                WinUISmokeTest.WriteCheckpoint(smokeTestOptions, "App.Constructor.Start");
            }

            // The argument is true only when the command line gave no smoke options.
            LanguageSelector.InitializeFromUserProfile(smokeTestOptions is null);

            try
            {
                InitializeComponent();
                WinUISmokeTest.WriteCheckpoint(smokeTestOptions, "App.Constructor.AfterInitializeComponent");
            }
            catch (Exception ex)
            {
                if (smokeTestOptions is not null)
                {
                    Environment.Exit(WinUISmokeTest.WriteFailure(smokeTestOptions, ex));
                }
                throw;
            }

            // Registered after InitializeComponent, so a failure there reaches the catch block
            // above rather than this handler.
            UnhandledException += App_UnhandledException;
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            WinUISmokeTestOptions options = smokeTestOptions;
            // Launch arguments are used only when the constructor found no smoke options.
            if (options is null && WinUISmokeTest.TryParse(args.Arguments, out WinUISmokeTestOptions launchOptions))
            {
                options = launchOptions;
                WinUISmokeTest.WriteCheckpoint(options, "App.OnLaunched.ArgumentsParsed");
            }

            if (options is not null)
            {
                LanguageSelector.InitializeFromUserProfile(false);
            }

            try
            {
                WinUISmokeTest.WriteCheckpoint(options, "App.OnLaunched.BeforeMainWindow");
                window = new MainWindow();
                MainWindow = window;
                WinUISmokeTest.WriteCheckpoint(options, "App.OnLaunched.AfterMainWindow");

                if (options is not null)
                {
                    // In smoke mode the test run takes the place of Activate, and the process
                    // exits with the value Run returns.
                    Environment.Exit(WinUISmokeTest.Run((MainWindow)window, options));
                    return;
                }

                window.Activate();
                if (window is MainWindow mainWindow)
                {
                    mainWindow.EnsureVisibleShellReady();
                    // Runs once now and again from the dispatcher queue, after work already queued
                    // there.
                    mainWindow.DispatcherQueue.TryEnqueue(mainWindow.EnsureVisibleShellReady);
                }
            }
            catch (Exception ex)
            {
                if (options is not null)
                {
                    Environment.Exit(WinUISmokeTest.WriteFailure(options, ex));
                }
                throw;
            }
        }

        private void App_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            if (smokeTestOptions is not null)
            {
                // Handled is not set here, so the exception stays unhandled after the failure is
                // written.
                WinUISmokeTest.WriteFailure(smokeTestOptions, e.Exception);
            }
        }
    }
}
