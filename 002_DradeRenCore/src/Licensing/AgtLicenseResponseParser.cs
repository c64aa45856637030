/*
 * Turns a license server reply into a key/value map that confirms an activation or deactivation
 * for one serial and machine. The reply is expanded into candidate texts: the raw text, its
 * URL-decoded form, and whatever AgtLicenseBdataCodec decodes from it. Each candidate is tried as
 * JSON, form data, loose key/value pairs and CSV, and any bdata/data/payload field is decoded and
 * parsed one level deeper. The first map whose serial, machine id and key or expiry date check out
 * is returned. Otherwise the last recognised server error code, or a generic format message, is
 * thrown as AgtLicenseException.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace DradeRen.Core.Licensing;

internal static class AgtLicenseResponseParser
{
    /// <summary>
    /// Status codes mapped to user-facing messages. TryReadKnownServerError looks up trimmed
    /// code/status/error/rec_num values here, so any value outside these eight keys is not treated
    /// as a server error.
    /// </summary>
    private static readonly Dictionary<string, string> ErrorMessages = new(StringComparer.OrdinalIgnoreCase)
    {
        ["400"] = "啟用資料不完整，請重新輸入序號。",
        ["401"] = "序號錯誤，請確認是否輸入完整。",
        ["403"] = "此序號已被其他電腦使用。",
        ["404"] = "找不到此序號，或此序號目前不能啟用。",
        ["405"] = "此序號已超過更換電腦上限。",
        ["406"] = "此序號已被停用。",
        ["407"] = "系統忙碌中，請稍後再試。",
        ["408"] = "此電腦沒有啟用記錄，無法反註冊。"
    };

    /// <summary>
    /// No expected key is passed, so ValidateExpectedMap instead requires the map to carry a
    /// parsable expiry date.
    /// </summary>
    public static Dictionary<string, string> ParseActivation(string responseText, string serial, string machineId)
    {
        return ParseExpectedResponse(responseText, serial, machineId, expectedKey: null);
    }

    /// <summary>
    /// Deactivation requires a key field equal to "AntiReg" (case-insensitive) and ignores dates
    /// entirely.
    /// </summary>
    public static Dictionary<string, string> ParseDeactivation(string responseText, string serial, string machineId)
    {
        return ParseExpectedResponse(responseText, serial, machineId, expectedKey: "AntiReg");
    }

    public static DateTime? ReadExpiryDate(IReadOnlyDictionary<string, string> map)
    {
        // Keys are tried in this order and the first one that parses wins, so a map with both
        // DenyDate and ExpireDate reports DenyDate. The time of day is dropped, and null comes
        // back when none of the keys parse.
        foreach (string key in new[] { "DenyDate", "ExpireDate", "ExpiryDate", "EndDate", "ValidUntil", "DueDate" })
        {
            if (TryGet(map, key, out string value) && TryParseDate(value, out DateTime parsed))
            {
                return parsed.Date;
            }
        }

        return null;
    }

    private static Dictionary<string, string> ParseExpectedResponse(string responseText, string serial, string machineId, string? expectedKey)
    {
        // The serial is validated before any parsing, so a malformed serial throws its own message
        // even if the reply is fine.
        string normalizedSerial = AgtLicenseSerial.NormalizeAndValidate(serial);
        // Keeps the most recent known error seen across all maps; it is only used if no map
        // validates.
        string serverError = string.Empty;

        foreach (string candidate in BuildCandidateTexts(responseText, machineId))
        {
            foreach (Dictionary<string, string> map in ParseMaps(candidate))
            {
                if (TryReadKnownServerError(map, out string mapError))
                {
                    serverError = mapError;
                }

                // Decoded payload maps are checked before the outer map, so a valid inner payload
                // wins over outer fields.
                if (TryReadNestedPayload(map, machineId, out IEnumerable<Dictionary<string, string>> nestedMaps))
                {
                    foreach (Dictionary<string, string> nested in nestedMaps)
                    {
                        if (ValidateExpectedMap(nested, normalizedSerial, machineId, expectedKey))
                        {
                            return nested;
                        }

                        if (TryReadKnownServerError(nested, out string nestedError))
                        {
                            serverError = nestedError;
                        }
                    }
                }

                if (ValidateExpectedMap(map, normalizedSerial, machineId, expectedKey))
                {
                    return map;
                }
            }
        }

        if (!string.IsNullOrWhiteSpace(serverError))
        {
            throw new AgtLicenseException(serverError);
        }

        throw new AgtLicenseException("伺服器回覆格式無法辨識，請稍後再試。");
    }

    /// <summary>
    /// Candidates are kept in order: raw, URL-decoded, then codec outputs. Add trims each one and
    /// drops blanks and exact duplicates; for example, a reply with no % or + decodes to the same
    /// text and is kept only once.
    /// </summary>
    private static IEnumerable<string> BuildCandidateTexts(string responseText, string machineId)
    {
        var candidates = new List<string>();
        Add(responseText);
        Add(WebUtility.UrlDecode(responseText));
        foreach (string item in AgtLicenseBdataCodec.DecodeResponseCandidates(responseText, machineId))
        {
            Add(item);
        }

        return candidates;

        void Add(string? value)
        {
            string text = value?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(text) || candidates.Any(candidate => string.Equals(candidate, text, StringComparison.Ordinal)))
            {
                return;
            }

            candidates.Add(text);
        }
    }

    /// <summary>
    /// Lazily yields every format that succeeds, so one text can give several maps. For example,
    /// "SN=1&amp;CPUID=2" yields both a form map and a loose map, while CSV is skipped because of
    /// the '='.
    /// </summary>
    private static IEnumerable<Dictionary<string, string>> ParseMaps(string text)
    {
        if (TryParseJson(text, out Dictionary<string, string> jsonMap))
        {
            yield return jsonMap;
        }

        if (TryParseForm(text, out Dictionary<string, string> formMap))
        {
            yield return formMap;
        }

        if (TryParseLooseKeyValue(text, out Dictionary<string, string> looseMap))
        {
            yield return looseMap;
        }

        if (TryParseCsv(text, out Dictionary<string, string> csvMap))
        {
            yield return csvMap;
        }
    }

    private static bool TryParseJson(string text, out Dictionary<string, string> map)
    {
        map = NewMap();
        // Only text starting with { or [ is parsed as JSON. Parse errors are swallowed and return
        // false.
        if (string.IsNullOrWhiteSpace(text) || (!text.TrimStart().StartsWith("{", StringComparison.Ordinal) && !text.TrimStart().StartsWith("[", StringComparison.Ordinal)))
        {
            return false;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(text);
            if (document.RootElement.ValueKind == JsonValueKind.Object)
            {
                ReadJsonObject(document.RootElement, map);
                return map.Count > 0;
            }

            if (document.RootElement.ValueKind == JsonValueKind.Array)
            {
                // For an array root, only the first object element is read; later elements are
                // ignored.
                foreach (JsonElement element in document.RootElement.EnumerateArray())
                {
                    if (element.ValueKind == JsonValueKind.Object)
                    {
                        ReadJsonObject(element, map);
                        return map.Count > 0;
                    }
                }
            }
        }
        catch
        {
            return false;
        }

        return false;
    }

    private static void ReadJsonObject(JsonElement element, Dictionary<string, string> map)
    {
        foreach (JsonProperty property in element.EnumerateObject())
        {
            map[property.Name] = JsonElementToString(property.Value);
        }
    }

    /// <summary>
    /// Nested objects and arrays are kept as raw JSON text, booleans become lowercase
    /// "true"/"false", and null or undefined becomes empty.
    /// </summary>
    private static string JsonElementToString(JsonElement element)
    {
        return element.ValueKind switch
        {
            JsonValueKind.String => element.GetString() ?? string.Empty,
            JsonValueKind.Number => element.GetRawText(),
            JsonValueKind.True => bool.TrueString.ToLowerInvariant(),
            JsonValueKind.False => bool.FalseString.ToLowerInvariant(),
            JsonValueKind.Object => element.GetRawText(),
            JsonValueKind.Array => element.GetRawText(),
            _ => string.Empty,
        };
    }

    private static bool TryParseForm(string text, out Dictionary<string, string> map)
    {
        map = NewMap();
        if (string.IsNullOrWhiteSpace(text) || !text.Contains("="))
        {
            return false;
        }

        // Both & and ; separate pairs. A part with no '=' or a leading '=' is skipped, and a later
        // duplicate key overwrites an earlier one.
        string[] parts = text.Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string part in parts)
        {
            int index = part.IndexOf('=');
            if (index <= 0)
            {
                continue;
            }

            string key = WebUtility.UrlDecode(part[..index].Trim());
            // Surrounding quotes are stripped before URL-decoding, so the value in "SN='12%2034'"
            // becomes "12 34".
            string value = WebUtility.UrlDecode(part[(index + 1)..].Trim().Trim('"', '\''));
            if (!string.IsNullOrWhiteSpace(key))
            {
                map[key] = value ?? string.Empty;
            }
        }

        return map.Count > 0;
    }

    private static bool TryParseLooseKeyValue(string text, out Dictionary<string, string> map)
    {
        map = NewMap();
        // Finds whitelisted keys anywhere in the text, optionally quoted, followed by =>, = or :.
        // Each value stops at a quote, comma, semicolon, &, ), ] or line break. For example, "'SN'
        // => '1234'," gives SN=1234.
        MatchCollection matches = Regex.Matches(
            text,
            @"['""]?(?<key>bdata|data|payload|SN|Serial|CPUID|MachineId|DenyDate|ExpireDate|ExpiryDate|EndDate|ValidUntil|DueDate|key|code|status|error|message|rec_num)['""]?\s*(?:=>|=|:)\s*['""]?(?<value>[^'"",;&\)\]\r\n]+)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        foreach (Match match in matches)
        {
            string key = match.Groups["key"].Value.Trim();
            string value = match.Groups["value"].Value.Trim();
            if (!string.IsNullOrWhiteSpace(key))
            {
                map[key] = value;
            }
        }

        return map.Count > 0;
    }

    private static bool TryParseCsv(string text, out Dictionary<string, string> map)
    {
        map = NewMap();
        // CSV is tried only when no other structure is evident, and at least two tokens are
        // needed.
        if (string.IsNullOrWhiteSpace(text) || text.Contains("{") || text.Contains("="))
        {
            return false;
        }

        string[] tokens = text.Split(new[] { ',', '\t', '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(token => token.Trim().Trim('"', '\''))
            .Where(token => token.Length > 0)
            .ToArray();
        if (tokens.Length < 2)
        {
            return false;
        }

        // Fields are assigned by content, not by position. The first token of 40+ characters after
        // normalising is SN, the first date-parsable token is DenyDate, a literal AntiReg is key,
        // and the first remaining token is CPUID. So "<48 digits>,<yyyyMMdd>,987654" maps 987654
        // to CPUID.
        string? serial = tokens.FirstOrDefault(token => AgtLicenseSerial.Normalize(token).Length >= 40);
        if (!string.IsNullOrWhiteSpace(serial))
        {
            map["SN"] = serial;
        }

        string? date = tokens.FirstOrDefault(token => TryParseDate(token, out _));
        if (!string.IsNullOrWhiteSpace(date))
        {
            map["DenyDate"] = date;
        }

        string? antiReg = tokens.FirstOrDefault(token => string.Equals(token, "AntiReg", StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrWhiteSpace(antiReg))
        {
            map["key"] = antiReg;
        }

        string? cpuid = tokens.FirstOrDefault(token => !string.Equals(token, serial, StringComparison.OrdinalIgnoreCase) && !string.Equals(token, date, StringComparison.OrdinalIgnoreCase) && !string.Equals(token, antiReg, StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrWhiteSpace(cpuid))
        {
            map["CPUID"] = cpuid;
        }

        return map.Count > 0;
    }

    /// <summary>
    /// Decodes bdata, data and payload in that order through the codec with the machine id, and
    /// parses every decoded text with all formats. The caller never runs this on the resulting
    /// maps, so only one level of nesting is unpacked.
    /// </summary>
    private static bool TryReadNestedPayload(IReadOnlyDictionary<string, string> map, string machineId, out IEnumerable<Dictionary<string, string>> nestedMaps)
    {
        var maps = new List<Dictionary<string, string>>();
        nestedMaps = maps;
        foreach (string key in new[] { "bdata", "data", "payload" })
        {
            if (!TryGet(map, key, out string value) || string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            foreach (string decoded in AgtLicenseBdataCodec.DecodeResponseCandidates(value, machineId))
            {
                maps.AddRange(ParseMaps(decoded));
            }
        }

        return maps.Count > 0;
    }

    /// <summary>
    /// A map passes only if it has SN or Serial matching the expected serial after Normalize (so
    /// separators in the reply don't matter) and an acceptable CPUID or MachineId. After that it
    /// needs either the expected key or, when no key is expected, an expiry date.
    /// </summary>
    private static bool ValidateExpectedMap(IReadOnlyDictionary<string, string> map, string normalizedSerial, string machineId, string? expectedKey)
    {
        if (!TryGet(map, "SN", out string serial) && !TryGet(map, "Serial", out serial))
        {
            return false;
        }

        if (!string.Equals(AgtLicenseSerial.Normalize(serial), normalizedSerial, StringComparison.Ordinal))
        {
            return false;
        }

        if (!TryGet(map, "CPUID", out string cpuid) && !TryGet(map, "MachineId", out cpuid))
        {
            return false;
        }

        if (!IsAcceptableCpuId(cpuid, machineId))
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(expectedKey))
        {
            return TryGet(map, "key", out string key) && string.Equals(key, expectedKey, StringComparison.OrdinalIgnoreCase);
        }

        return ReadExpiryDate(map).HasValue;
    }

    private static bool TryReadKnownServerError(IReadOnlyDictionary<string, string> map, out string message)
    {
        message = string.Empty;
        // Keys are checked in this order, and the first one holding a known code decides the
        // message.
        foreach (string key in new[] { "code", "status", "error", "rec_num" })
        {
            if (!TryGet(map, key, out string value))
            {
                continue;
            }

            value = value.Trim();
            if (ErrorMessages.TryGetValue(value, out string? knownMessage) && !string.IsNullOrWhiteSpace(knownMessage))
            {
                message = knownMessage;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries a direct lookup first, then a case-insensitive scan, so lookups work even on maps
    /// built with a different comparer. On a miss the out value is empty, not null.
    /// </summary>
    private static bool TryGet(IReadOnlyDictionary<string, string> map, string key, out string value)
    {
        if (map.TryGetValue(key, out value!))
        {
            return true;
        }

        foreach (KeyValuePair<string, string> pair in map)
        {
            if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                value = pair.Value;
                return true;
            }
        }

        value = string.Empty;
        return false;
    }

    /// <summary>
    /// A blank reply id never matches. Otherwise the ids must be equal ignoring case and
    /// surrounding spaces, or both must parse as the same long. For example, "00123" matches "123".
    /// </summary>
    private static bool IsAcceptableCpuId(string cpuid, string machineId)
    {
        if (string.IsNullOrWhiteSpace(cpuid))
        {
            return false;
        }

        if (string.Equals(cpuid.Trim(), machineId.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return long.TryParse(
                cpuid.Trim(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out long replyNumber)
            && long.TryParse(
                machineId.Trim(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out long machineNumber)
            && replyNumber == machineNumber;
    }

    private static bool TryParseDate(string value, out DateTime parsed)
    {
        // Exact formats are tried first with the invariant culture, then a general invariant
        // parse, and last the current culture. A compact yyyyMMdd value is only read by the
        // exact-format pass.
        string[] formats = { "yyyyMMdd", "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "yyyy-MM-dd HH:mm:ss", "yyyy/MM/dd HH:mm:ss", "M/d/yyyy", "MM/dd/yyyy" };
        return DateTime.TryParseExact(value.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsed)
            || DateTime.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsed)
            || DateTime.TryParse(value.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out parsed);
    }

    /// <summary>
    /// Every parsed map uses case-insensitive keys, so "sn" and "SN" refer to the same entry.
    /// </summary>
    private static Dictionary<string, string> NewMap() => new(StringComparer.OrdinalIgnoreCase);
}
