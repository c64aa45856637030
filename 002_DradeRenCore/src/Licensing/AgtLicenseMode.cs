/*
 * The three modes that AgtLicenseService assigns to a licence status.
 */
namespace DradeRen.Core.Licensing;

public enum AgtLicenseMode
{
    Trial,
    Activated,
    Blocked
}
