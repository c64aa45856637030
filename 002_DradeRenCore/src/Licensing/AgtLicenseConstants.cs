namespace DradeRen.Core.Licensing;

public static class AgtLicenseConstants
{
    /// <summary>
    /// The environment variable that holds the licence server's address (an absolute http or
    /// https URL). Activation, deactivation and the purchase and renewal links all use it.
    /// </summary>
    public const string ServerUrlEnvironmentVariable = "AGT_LICENSE_SERVER_URL";

    public const int TrialDays = 7;

    /// <summary>
    /// The licence folder lives under the current user's LocalApplicationData, read on every use;
    /// DoNotVerify keeps the path absolute while that folder does not exist yet.
    /// </summary>
    public static string LicenseDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "DradeRen",
        "License");

    public static string LicenseFilePath => Path.Combine(LicenseDirectory, "agt.lic");

    public static string TrialRecordFilePath => Path.Combine(LicenseDirectory, "trial.dat");
}
