using System.Text;

namespace DradeRen.Core.Licensing;

/// <summary>
/// Reads the base64 "bdata" form of a licence server reply (standard or URL-safe alphabet) back
/// into text, so the parser can read the fields inside it.
/// </summary>
internal static class AgtLicenseBdataCodec
{
    public static IEnumerable<string> DecodeResponseCandidates(string text, string machineId)
    {
        string source = text?.Trim() ?? string.Empty;
        if (source.Length == 0)
        {
            yield break;
        }

        string standard = source.Replace('-', '+').Replace('_', '/');
        standard = standard.PadRight(standard.Length + ((4 - (standard.Length % 4)) % 4), '=');
        byte[] bytes = new byte[standard.Length];
        if (!Convert.TryFromBase64String(standard, bytes, out int length))
        {
            yield break;
        }

        string decoded;
        try
        {
            decoded = new UTF8Encoding(false, true).GetString(bytes, 0, length);
        }
        catch (DecoderFallbackException)
        {
            yield break;
        }

        if (decoded.Length > 0 && !decoded.Any(character => char.IsControl(character) && !char.IsWhiteSpace(character)))
        {
            yield return decoded;
        }
    }
}
