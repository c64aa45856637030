/*
 * Builds short, deterministic ids by appending the first characters of a lowercase hex SHA-256 of
 * the seed to a prefix.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Run;

internal static class RunEvidenceIdHash
{
    public static string Create(string prefix, string seed, int length = 12)
    {
        using SHA256 sha256 = SHA256.Create();
        // A null seed hashes like an empty string, so both give the same id.
        byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(seed ?? string.Empty));
        return prefix + ToLowerHex(hashBytes, length);
    }

    private static string ToLowerHex(byte[] bytes, int length)
    {
        StringBuilder builder = new(bytes.Length * 2);
        foreach (byte value in bytes)
        {
            _ = builder.Append(value.ToString("x2", CultureInfo.InvariantCulture));
        }

        string text = builder.ToString();
        // SHA-256 yields 32 bytes, which is 64 hex characters; the default length of 12 keeps the
        // first 12, and any length of 64 or more returns the full text.
        return text.Length <= length ? text : text[..length];
    }
}
