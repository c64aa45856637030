namespace DradeRen.Core.Licensing;

/// <summary>
/// A licence failure whose message is shown to the operator as it is.
/// </summary>
public sealed class AgtLicenseException : Exception
{
    public AgtLicenseException(string message)
        : base(message)
    {
    }

    public AgtLicenseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
