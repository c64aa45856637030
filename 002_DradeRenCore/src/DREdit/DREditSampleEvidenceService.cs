/*
 * Reads a binary sample file into a DREditSampleEvidence result, finding the file among candidate
 * paths and falling back to a ".lastgood" copy when the primary file is missing or does not parse.
 * LoadDefaultEvidence builds paths with GetDefaultFilePathCandidates and passes the first existing
 * one to LoadEvidence, which reads bytes through ReadEvidenceFromFile and parses them in
 * TryBuildEvidence. The parser walks nested big-endian records: groups with an 8-byte id/length
 * header, slots inside each group with the same header, and slot payloads that start with width
 * and height followed by RGB bytes. Missing files, I/O or access errors and malformed data come
 * back as failed evidence with a stop reason, and every result carries an id from
 * CreateEvidenceId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit
{
    public sealed class DREditSampleEvidenceService : IDREditSampleEvidenceService
    {
        /// <summary>
        /// Group headers and slot headers are a 4-byte id plus a 4-byte length, and an image
        /// payload starts with a 4-byte width plus a 4-byte height, so this one size is used for
        /// all three.
        /// </summary>
        private const int RecordHeaderLength = 8;
        /// <summary>
        /// Pixels are packed RGB with no row padding, so a 2x3 image needs 18 bytes.
        /// </summary>
        private const int BytesPerPixel = 3;
        /// <summary>
        /// Caps width*height at 16,777,216 pixels, so an accepted image needs at most 50,331,648
        /// RGB bytes; that fits in an int, which the array allocation and casts in TryParseSlot
        /// rely on.
        /// </summary>
        private const int MaxSamplePixels = 16 * 1024 * 1024;
        /// <summary>
        /// Only these two group ids are parsed; any other group is skipped whole and counted as
        /// unknown.
        /// </summary>
        private const int LowerGroupId = 101;
        private const int UpperGroupId = 102;
        /// <summary>
        /// Subfolder appended to every root when candidate paths are built.
        /// </summary>
        private const string SampleFolderName = "Sys";

        /// <summary>
        /// Maps slot ids to display names. The lookup is by exact id, so a slot is parsed only if
        /// its id is a key here; any other slot is skipped by its length and counted as unknown.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, string> KnownSampleNames =
            new Dictionary<int, string>
            {
                [11] = "A01",
                [112] = "A02",
                [113] = "A03",
                [114] = "A04",
                [115] = "A05",
                [116] = "A06",
                [117] = "A07",
                [118] = "A08",
                [119] = "A09",
                [120] = "A10",
                [1] = "B01",
                [2] = "B02",
                [3] = "B03",
                [4] = "B04",
                [5] = "B05",
                [6] = "B06",
                [7] = "B07",
                [8] = "B08",
                [9] = "B09",
                [10] = "B10",
                [211] = "B11",
                [212] = "B12",
                [213] = "B13",
                [214] = "B14",
                [215] = "B15",
                [216] = "B16",
                [217] = "B17",
                [208] = "B18",
                [219] = "B19",
                [220] = "B20"
            };

        /// <summary>
        /// Only the first candidate that exists is loaded; if it fails to parse, later candidates
        /// are not tried, though LoadEvidence still tries its .lastgood copy.
        /// </summary>
        public DREditSampleEvidence LoadDefaultEvidence(
            string settingsRootPath = "",
            string workModeCode = "",
            int sampleIndex = 1)
        {
            var candidates = GetDefaultFilePathCandidates(
                settingsRootPath,
                workModeCode,
                sampleIndex);

            for (var index = 0; index < candidates.Count; index++)
            {
                if (File.Exists(candidates[index]))
                {
                    return LoadEvidence(candidates[index]);
                }
            }

            // With no existing candidate the failure names the first candidate, or an empty path
            // when every root was blank and no candidate was built.
            var sourcePath = candidates.Count == 0 ? string.Empty : candidates[0];
            var message = candidates.Count == 0
                ? "No DREdit sample file path could be resolved."
                : $"DREdit sample file was not found. Checked {candidates.Count} path(s).";

            return CreateFailure(
                message,
                sourcePath,
                usedLastGood: false,
                fileLength: 0,
                stopReason: "dredit-sample-file-not-found",
                bytes: Array.Empty<byte>());
        }

        /// <summary>
        /// Null is treated as an empty path. An existing file is read first and its .lastgood copy
        /// is tried only when that read or parse fails. A missing file goes straight to the
        /// .lastgood copy.
        /// </summary>
        public DREditSampleEvidence LoadEvidence(string filePath)
        {
            var sourcePath = filePath ?? string.Empty;
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                return CreateFailure(
                    "No DREdit sample file path was provided.",
                    sourcePath,
                    usedLastGood: false,
                    fileLength: 0,
                    stopReason: "dredit-sample-path-empty",
                    bytes: Array.Empty<byte>());
            }

            if (File.Exists(sourcePath))
            {
                var primaryEvidence = ReadEvidenceFromFile(sourcePath, usedLastGood: false);
                if (primaryEvidence.IsSuccess)
                {
                    return primaryEvidence;
                }

                var fallbackEvidence = TryLoadLastGood(sourcePath);
                // If the fallback also fails, the primary failure is returned so the caller sees
                // why the main file was rejected rather than why the fallback was missing.
                return fallbackEvidence.IsSuccess ? fallbackEvidence : primaryEvidence;
            }

            var missingEvidence = TryLoadLastGood(sourcePath);
            if (missingEvidence.IsSuccess)
            {
                return missingEvidence;
            }

            // This not-found failure replaces whatever failure the .lastgood attempt produced and
            // names the primary path.
            return CreateFailure(
                $"DREdit sample file was not found: {sourcePath}",
                sourcePath,
                usedLastGood: false,
                fileLength: 0,
                stopReason: "dredit-sample-file-not-found",
                bytes: Array.Empty<byte>());
        }

        /// <summary>
        /// Parses bytes without touching disk. A null array becomes empty, which parses as success
        /// with zero slots because the record loop never runs.
        /// </summary>
        public DREditSampleEvidence BuildEvidenceFromBytes(
            byte[] bytes,
            string sourcePath = "",
            bool usedLastGood = false)
        {
            var data = bytes ?? Array.Empty<byte>();
            return TryBuildEvidence(data, sourcePath, usedLastGood);
        }

        /// <summary>
        /// Order is the caller's root, then ApplicationData\AGT, then ApplicationData\DradeRen.
        /// Example: root "C:\R", mode "2", index 1 gives C:\R\Sys\DR_Sample_Codex_1.dat,
        /// C:\R\Sys\DR_Sample_1.dat and C:\R\Sys\DR_Sample.dat, then the same three names under
        /// each ApplicationData root. Blank roots add nothing, and repeated paths are dropped.
        /// </summary>
        public IReadOnlyList<string> GetDefaultFilePathCandidates(
            string settingsRootPath = "",
            string workModeCode = "",
            int sampleIndex = 1)
        {
            var candidates = new List<string>();
            // The index is clamped to 1..5 before any file name is built.
            var normalizedSampleIndex = NormalizeSampleIndex(sampleIndex);
            AddRootCandidates(candidates, settingsRootPath, workModeCode, normalizedSampleIndex);

            var applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AddRootCandidates(
                candidates,
                Path.Combine(applicationData, "AGT"),
                workModeCode,
                normalizedSampleIndex);
            AddRootCandidates(
                candidates,
                Path.Combine(applicationData, "DradeRen"),
                workModeCode,
                normalizedSampleIndex);

            return candidates;
        }

        /// <summary>
        /// Only IOException and UnauthorizedAccessException become a failure result, reported with
        /// file length 0; any other exception from ReadAllBytes propagates to the caller.
        /// </summary>
        private static DREditSampleEvidence ReadEvidenceFromFile(string filePath, bool usedLastGood)
        {
            try
            {
                var bytes = File.ReadAllBytes(filePath);
                return TryBuildEvidence(bytes, filePath, usedLastGood);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return CreateFailure(
                    "Unable to read DREdit sample file: " + exception.Message,
                    filePath,
                    usedLastGood,
                    fileLength: 0,
                    stopReason: "dredit-sample-read-failed",
                    bytes: Array.Empty<byte>());
            }
        }

        private static DREditSampleEvidence TryLoadLastGood(string primaryPath)
        {
            // The fallback is the full primary path with ".lastgood" appended, so "a.dat" becomes
            // "a.dat.lastgood".
            var lastGoodPath = primaryPath + ".lastgood";
            if (!File.Exists(lastGoodPath))
            {
                // usedLastGood is set even though nothing was read, so the result records that the
                // fallback was attempted.
                return CreateFailure(
                    "DREdit sample fallback file was not found: " + lastGoodPath,
                    lastGoodPath,
                    usedLastGood: true,
                    fileLength: 0,
                    stopReason: "dredit-sample-lastgood-not-found",
                    bytes: Array.Empty<byte>());
            }

            return ReadEvidenceFromFile(lastGoodPath, usedLastGood: true);
        }

        /// <summary>
        /// Walks top-level group records until the data ends or the first structural error. Slots
        /// parsed before an error stay in the result, but success depends only on
        /// invalidRecordCount staying zero, and unknown groups or slots never make the parse fail.
        /// </summary>
        private static DREditSampleEvidence TryBuildEvidence(
            byte[] data,
            string sourcePath,
            bool usedLastGood)
        {
            var slots = new List<DREditSampleSlot>();
            var groupCount = 0;
            var knownGroupCount = 0;
            var unknownRecordCount = 0;
            var invalidRecordCount = 0;
            var invalidReason = string.Empty;
            var offset = 0;

            while (offset < data.Length)
            {
                // One to seven trailing bytes cannot hold a header and are counted as an invalid
                // record.
                if (!CanReadRecordHeader(data, offset))
                {
                    invalidRecordCount++;
                    invalidReason = "The DREdit sample file ended inside a record header.";
                    break;
                }

                // Example: bytes 00 00 00 65 00 00 00 10 give group 101 with a 16-byte body
                // starting right after the header.
                var groupId = ReadInt32BigEndian(data, offset);
                var groupLength = ReadInt32BigEndian(data, offset + 4);
                offset += RecordHeaderLength;

                // Rejecting negative lengths and lengths past the end keeps the offset advance
                // below from passing data.Length or going backwards.
                if (!IsValidRecordLength(data, offset, groupLength))
                {
                    invalidRecordCount++;
                    invalidReason = $"The DREdit sample group {groupId} has an invalid length.";
                    break;
                }

                // groupCount includes unknown groups whose header and length were valid, so it can
                // exceed knownGroupCount.
                groupCount++;
                if (!IsKnownGroup(groupId))
                {
                    unknownRecordCount++;
                    offset += groupLength;
                    continue;
                }

                knownGroupCount++;
                // The counters are shared by ref. invalidReason is reset to empty on each
                // successful group, which is harmless because the loop breaks as soon as a group
                // fails and its reason is kept.
                if (!TryParseGroup(
                        data,
                        offset,
                        groupLength,
                        groupId,
                        slots,
                        ref unknownRecordCount,
                        ref invalidRecordCount,
                        out invalidReason))
                {
                    break;
                }

                offset += groupLength;
            }

            // A slot is either an image or empty, so these two counts always add up to
            // slots.Count.
            var imageCount = slots.Count(slot => slot.HasImage);
            var emptySlotCount = slots.Count(slot => !slot.HasImage);
            var isSuccess = invalidRecordCount == 0;
            var stopReason = isSuccess ? string.Empty : "dredit-sample-parse-failed";
            var message = BuildMessage(isSuccess, slots.Count, imageCount, invalidReason, usedLastGood);

            // The raw data is returned alongside the parsed slots, and the id is derived from the
            // full data plus the slot and invalid counts.
            return new DREditSampleEvidence(
                isSuccess,
                message,
                sourcePath,
                usedLastGood,
                data.Length,
                groupCount,
                knownGroupCount,
                slots.Count,
                imageCount,
                emptySlotCount,
                unknownRecordCount,
                invalidRecordCount,
                CreateEvidenceId(data, slots.Count, invalidRecordCount),
                stopReason,
                slots,
                data);
        }

        /// <summary>
        /// Walks slot records inside one group body. groupEnd is within the array because the
        /// caller checked the group length, and each slot length is checked against groupEnd rather
        /// than the end of the data, so a slot cannot run into the next group.
        /// </summary>
        private static bool TryParseGroup(
            byte[] data,
            int groupOffset,
            int groupLength,
            int groupId,
            ICollection<DREditSampleSlot> slots,
            ref int unknownRecordCount,
            ref int invalidRecordCount,
            out string invalidReason)
        {
            var groupEnd = groupOffset + groupLength;
            invalidReason = string.Empty;

            while (groupOffset < groupEnd)
            {
                // Fewer than eight bytes left inside the group cannot hold a slot header.
                if (groupEnd - groupOffset < RecordHeaderLength)
                {
                    invalidRecordCount++;
                    invalidReason = $"The {GetGroupName(groupId)} sample group ended inside a slot header.";
                    return false;
                }

                var slotId = ReadInt32BigEndian(data, groupOffset);
                var payloadLength = ReadInt32BigEndian(data, groupOffset + 4);
                groupOffset += RecordHeaderLength;

                // Example: a 20-byte group body leaves 12 bytes after the first slot header, so a
                // payload length of 13 is rejected here.
                if (payloadLength < 0 || payloadLength > groupEnd - groupOffset)
                {
                    invalidRecordCount++;
                    invalidReason = $"The {GetGroupName(groupId)} sample slot {slotId} has an invalid length.";
                    return false;
                }

                // Unknown slot ids are stepped over using their declared length, which was checked
                // above.
                if (!KnownSampleNames.TryGetValue(slotId, out var slotName))
                {
                    unknownRecordCount++;
                    groupOffset += payloadLength;
                    continue;
                }

                if (!TryParseSlot(
                        data,
                        groupOffset,
                        payloadLength,
                        groupId,
                        slotId,
                        slotName,
                        slots,
                        ref invalidRecordCount,
                        out invalidReason))
                {
                    return false;
                }

                groupOffset += payloadLength;
            }

            return true;
        }

        /// <summary>
        /// A payload is width, height, then width*height*3 RGB bytes. Width and height both zero
        /// mark an empty slot recorded without pixels; a negative value, or exactly one zero, is
        /// invalid. Payload bytes after the RGB data are ignored.
        /// </summary>
        private static bool TryParseSlot(
            byte[] data,
            int payloadOffset,
            int payloadLength,
            int groupId,
            int slotId,
            string slotName,
            ICollection<DREditSampleSlot> slots,
            ref int invalidRecordCount,
            out string invalidReason)
        {
            invalidReason = string.Empty;
            var groupName = GetGroupName(groupId);

            if (payloadLength < RecordHeaderLength)
            {
                invalidRecordCount++;
                invalidReason = $"The {groupName} sample slot {slotName} is shorter than the legacy image header.";
                return false;
            }

            var width = ReadInt32BigEndian(data, payloadOffset);
            var height = ReadInt32BigEndian(data, payloadOffset + 4);

            if (width == 0 && height == 0)
            {
                slots.Add(new DREditSampleSlot(
                    groupId: groupId,
                    groupName: groupName,
                    slotId: slotId,
                    slotName: slotName,
                    width: width,
                    height: height,
                    rgbByteCount: 0,
                    hasImage: false,
                    isKnownSlot: true,
                    status: "empty",
                    message: "Legacy slot has no image.",
                    rgbBytes: null));
                return true;
            }

            if (width <= 0 || height <= 0)
            {
                invalidRecordCount++;
                invalidReason = $"The {groupName} sample slot {slotName} has invalid dimensions {width}x{height}.";
                return false;
            }

            // The product is taken in long so large dimensions cannot overflow; 65536x65536 would
            // wrap to 0 in int arithmetic.
            var pixelCount = (long)width * height;
            if (pixelCount > MaxSamplePixels)
            {
                invalidRecordCount++;
                invalidReason = $"The {groupName} sample slot {slotName} exceeds the maximum allowed pixel count.";
                return false;
            }

            // Example: a 4x2 image is 8 pixels and 24 RGB bytes, so the payload must be at least 8
            // + 24 = 32 bytes.
            var rgbByteLength = pixelCount * BytesPerPixel;
            if (rgbByteLength > payloadLength - RecordHeaderLength)
            {
                invalidRecordCount++;
                invalidReason = $"The {groupName} sample slot {slotName} ended before all RGB bytes were available.";
                return false;
            }

            // The pixels are copied into their own array, so each slot holds its image apart from
            // the file buffer. The cast is safe because of the pixel cap.
            var pixels = new byte[(int)rgbByteLength];
            Buffer.BlockCopy(data, payloadOffset + RecordHeaderLength, pixels, 0, pixels.Length);

            slots.Add(new DREditSampleSlot(
                groupId: groupId,
                groupName: groupName,
                slotId: slotId,
                slotName: slotName,
                width: width,
                height: height,
                rgbByteCount: (int)rgbByteLength,
                hasImage: true,
                isKnownSlot: true,
                status: "image",
                message: "Legacy RGB sample image metadata is valid.",
                rgbBytes: pixels));

            return true;
        }

        /// <summary>
        /// Builds a failed result with every count zero and no slots. The id is still computed from
        /// the bytes given; every caller in this class passes an empty array.
        /// </summary>
        private static DREditSampleEvidence CreateFailure(
            string message,
            string sourcePath,
            bool usedLastGood,
            long fileLength,
            string stopReason,
            byte[] bytes)
        {
            return new DREditSampleEvidence(
                false,
                message,
                sourcePath,
                usedLastGood,
                fileLength,
                groupCount: 0,
                knownGroupCount: 0,
                slotCount: 0,
                imageCount: 0,
                emptySlotCount: 0,
                unknownRecordCount: 0,
                invalidRecordCount: 0,
                CreateEvidenceId(bytes, 0, 0),
                stopReason,
                Array.Empty<DREditSampleSlot>(),
                bytes);
        }

        /// <summary>
        /// On failure the parser's reason is used, or a generic text if it is blank. On success a
        /// file with no known slots gets its own wording, and fallback use is noted in both success
        /// texts.
        /// </summary>
        private static string BuildMessage(
            bool isSuccess,
            int slotCount,
            int imageCount,
            string invalidReason,
            bool usedLastGood)
        {
            if (!isSuccess)
            {
                return string.IsNullOrWhiteSpace(invalidReason)
                    ? "DREdit sample evidence could not be parsed."
                    : invalidReason;
            }

            var lastGoodSuffix = usedLastGood ? " using .lastgood fallback" : string.Empty;
            return slotCount == 0
                ? $"DREdit sample evidence is valid{lastGoodSuffix}, but no known sample slots were found."
                : $"DREdit sample evidence is ready{lastGoodSuffix}: {slotCount} slot(s), {imageCount} image slot(s).";
        }

        /// <summary>
        /// Adds the mode-specific and generic numbered names under the root's Sys folder; a blank
        /// root adds nothing.
        /// </summary>
        private static void AddRootCandidates(
            ICollection<string> candidates,
            string rootPath,
            string workModeCode,
            int sampleIndex)
        {
            if (string.IsNullOrWhiteSpace(rootPath))
            {
                return;
            }

            var primaryNames = GetSampleFileNames(workModeCode, sampleIndex);
            for (var index = 0; index < primaryNames.Count; index++)
            {
                AddCandidate(candidates, Path.Combine(rootPath, SampleFolderName, primaryNames[index]));
            }

            // The unnumbered legacy file name is a candidate only for sample 1, after the numbered
            // names.
            if (sampleIndex == 1)
            {
                AddCandidate(candidates, Path.Combine(rootPath, SampleFolderName, "DR_Sample.dat"));
            }
        }

        /// <summary>
        /// The mode-specific name, when there is one, comes before the generic numbered name, which
        /// is always added; the "LINE" mode gets only the generic name.
        /// </summary>
        private static IReadOnlyList<string> GetSampleFileNames(string workModeCode, int sampleIndex)
        {
            var normalized = NormalizeWorkMode(workModeCode);
            var names = new List<string>();

            if (string.Equals(normalized, "Codex", StringComparison.OrdinalIgnoreCase))
            {
                names.Add("DR_Sample_Codex_" + sampleIndex.ToString(CultureInfo.InvariantCulture) + ".dat");
            }
            else if (string.Equals(normalized, "Antigravity", StringComparison.OrdinalIgnoreCase))
            {
                names.Add("DR_Sample_Antigravity_" + sampleIndex.ToString(CultureInfo.InvariantCulture) + ".dat");
            }

            names.Add("DR_Sample_" + sampleIndex.ToString(CultureInfo.InvariantCulture) + ".dat");
            return names;
        }

        /// <summary>
        /// Trims and ignores case: "2" or "Codex" give Codex, "3" or "Antigravity" give
        /// Antigravity, and anything else, including null, empty or "1", gives "LINE".
        /// </summary>
        private static string NormalizeWorkMode(string workModeCode)
        {
            var code = (workModeCode ?? string.Empty).Trim();
            if (string.Equals(code, "2", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(code, "Codex", StringComparison.OrdinalIgnoreCase))
            {
                return "Codex";
            }

            if (string.Equals(code, "3", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(code, "Antigravity", StringComparison.OrdinalIgnoreCase))
            {
                return "Antigravity";
            }

            return "LINE";
        }

        /// <summary>
        /// Example: 0 becomes 1, 9 becomes 5, and 3 stays 3.
        /// </summary>
        private static int NormalizeSampleIndex(int sampleIndex)
        {
            if (sampleIndex < 1)
            {
                return 1;
            }

            return sampleIndex > 5 ? 5 : sampleIndex;
        }

        private static void AddCandidate(ICollection<string> candidates, string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // Paths that differ only in letter case count as duplicates, so the first spelling
            // added wins.
            if (candidates.Any(candidate => string.Equals(candidate, path, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            candidates.Add(path);
        }

        /// <summary>
        /// True only when a full 8-byte header starts at offset.
        /// </summary>
        private static bool CanReadRecordHeader(byte[] data, int offset)
        {
            return offset >= 0 && data.Length - offset >= RecordHeaderLength;
        }

        /// <summary>
        /// Written as a subtraction so that adding a large length to the offset cannot overflow.
        /// </summary>
        private static bool IsValidRecordLength(byte[] data, int payloadOffset, int length)
        {
            return length >= 0 && length <= data.Length - payloadOffset;
        }

        private static bool IsKnownGroup(int groupId)
        {
            return groupId == LowerGroupId || groupId == UpperGroupId;
        }

        private static string GetGroupName(int groupId)
        {
            if (groupId == LowerGroupId)
            {
                return "Lower";
            }

            return groupId == UpperGroupId ? "Upper" : "Group " + groupId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Most significant byte first. A leading byte of 0x80 or more gives a negative result,
        /// such as FF FF FF FF giving -1, which the length checks reject.
        /// </summary>
        private static int ReadInt32BigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24)
                   | (data[offset + 1] << 16)
                   | (data[offset + 2] << 8)
                   | data[offset + 3];
        }

        /// <summary>
        /// Produces "dredit-sample-" plus the first 8 SHA-256 bytes as 16 lowercase hex digits,
        /// then "-slotCount-invalidCount". The same bytes always give the same hash part, and the
        /// counts separate different parse outcomes.
        /// </summary>
        private static string CreateEvidenceId(byte[] bytes, int slotCount, int invalidRecordCount)
        {
            var source = bytes ?? Array.Empty<byte>();
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(source);
            var builder = new StringBuilder();

            for (var index = 0; index < 8 && index < hash.Length; index++)
            {
                builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
            }

            builder.Append('-');
            builder.Append(slotCount.ToString(CultureInfo.InvariantCulture));
            builder.Append('-');
            builder.Append(invalidRecordCount.ToString(CultureInfo.InvariantCulture));
            return "dredit-sample-" + builder;
        }
    }
}
