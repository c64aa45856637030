/*
 * Normalizes license serials by removing whitespace and dash-like separators, then validates the
 * result. A valid serial is digits only, at least 40 long and a multiple of 8 in length.
 * TryNormalizeAndValidate reports the failure message, while NormalizeAndValidate throws it as
 * AgtLicenseException.
 */
using System.Text;

namespace DradeRen.Core.Licensing;

public static class AgtLicenseSerial
{
    public static string Normalize(string serial)
    {
        // Null or blank input becomes an empty string; otherwise only ignored separators are
        // removed, so "1234-5678 9012" becomes "123456789012".
        string source = serial?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(source))
        {
            return string.Empty;
        }

        var builder = new StringBuilder(source.Length);
        foreach (char character in source)
        {
            if (ShouldIgnore(character))
            {
                continue;
            }

            builder.Append(character);
        }

        return builder.ToString();
    }

    public static bool TryNormalizeAndValidate(string serial, out string normalizedSerial, out string errorMessage)
    {
        normalizedSerial = Normalize(serial);
        errorMessage = string.Empty;
        if (string.IsNullOrEmpty(normalizedSerial))
        {
            errorMessage = "請輸入授權序號。";
            return false;
        }

        foreach (char character in normalizedSerial)
        {
            if (character is < '0' or > '9')
            {
                errorMessage = "序號只能包含數字，可包含空白或連字號作為分隔。";
                return false;
            }
        }

        // Lengths 40, 48 and 56 are accepted, while 44 is rejected because it is not a multiple of
        // 8.
        if (normalizedSerial.Length < 40 || normalizedSerial.Length % 8 != 0)
        {
            errorMessage = "序號長度不正確，請確認是否完整貼上。";
            return false;
        }

        return true;
    }

    public static string NormalizeAndValidate(string serial)
    {
        if (TryNormalizeAndValidate(serial, out string normalizedSerial, out string errorMessage))
        {
            return normalizedSerial;
        }

        throw new AgtLicenseException(errorMessage);
    }

    private static bool ShouldIgnore(char character)
    {
        // Besides whitespace, this drops the ASCII hyphen, the Unicode hyphen and dash range, the
        // minus sign, the ideographic space, the zero-width space and the byte-order mark.
        return char.IsWhiteSpace(character)
            || character is '-'
                or '\u2010'
                or '\u2011'
                or '\u2012'
                or '\u2013'
                or '\u2014'
                or '\u2212'
                or '\u3000'
                or '\u200B'
                or '\uFEFF';
    }
}
