/*
 * Immutable result of reading one DREdit sample source. It holds the outcome, parse counts, the
 * parsed slots and the raw bytes, with null text and lists replaced by empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DradeRen.Core.DREdit
{
    /// <summary>
    /// Built both for parsed files and for early failures; in the early-failure case every count is
    /// zero and Slots is empty.
    /// </summary>
    public sealed class DREditSampleEvidence
    {
        public DREditSampleEvidence(
            bool isSuccess,
            string message,
            string sourcePath,
            bool usedLastGood,
            long fileLength,
            int groupCount,
            int knownGroupCount,
            int slotCount,
            int imageCount,
            int emptySlotCount,
            int unknownRecordCount,
            int invalidRecordCount,
            string evidenceId,
            string stopReason,
            IReadOnlyList<DREditSampleSlot> slots,
            IReadOnlyList<byte> sourceBytes = null)
        {
            IsSuccess = isSuccess;
            Message = message ?? string.Empty;
            SourcePath = sourcePath ?? string.Empty;
            UsedLastGood = usedLastGood;
            // Negative sizes and counts are clamped to zero so consumers can use them without sign
            // checks.
            FileLength = Math.Max(0, fileLength);
            GroupCount = Math.Max(0, groupCount);
            KnownGroupCount = Math.Max(0, knownGroupCount);
            SlotCount = Math.Max(0, slotCount);
            ImageCount = Math.Max(0, imageCount);
            EmptySlotCount = Math.Max(0, emptySlotCount);
            UnknownRecordCount = Math.Max(0, unknownRecordCount);
            InvalidRecordCount = Math.Max(0, invalidRecordCount);
            EvidenceId = evidenceId ?? string.Empty;
            StopReason = stopReason ?? string.Empty;
            // Slots and source bytes are copied into arrays, so the evidence cannot change through
            // the caller's lists.
            Slots = slots?.ToArray() ?? Array.Empty<DREditSampleSlot>();
            SourceBytes = sourceBytes?.ToArray() ?? Array.Empty<byte>();
        }

        public bool IsSuccess { get; }

        public string Message { get; }

        public string SourcePath { get; }

        /// <summary>
        /// True when the values came from the "&lt;path&gt;.lastgood" fallback rather than the
        /// requested file.
        /// </summary>
        public bool UsedLastGood { get; }

        public long FileLength { get; }

        public int GroupCount { get; }

        public int KnownGroupCount { get; }

        public int SlotCount { get; }

        public int ImageCount { get; }

        public int EmptySlotCount { get; }

        public int UnknownRecordCount { get; }

        public int InvalidRecordCount { get; }

        public string EvidenceId { get; }

        public string StopReason { get; }

        public IReadOnlyList<DREditSampleSlot> Slots { get; }

        public IReadOnlyList<byte> SourceBytes { get; }

        /// <summary>
        /// True whenever at least one known slot was parsed, whether it holds an image or is empty.
        /// </summary>
        public bool HasSlots => Slots.Count > 0;
    }
}
