/*
 * Models a span of time with one duty status and edits a timeline of such spans. Insert overlays
 * another block and returns the pieces that replace this one. Remove cuts an interval out and
 * returns what is left. Both can return this same instance, in some branches changed in place, so
 * a caller must not assume the original block is left untouched.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainDutyTimeBlock
    {
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
        public HosOperatorDutyStatus EffectiveStatus { get; set; }

        /// <summary>
        /// A missing status becomes the enum's zero value. Start and end are not checked against
        /// each other.
        /// </summary>
        public DomainDutyTimeBlock(DateTimeOffset start, DateTimeOffset end, HosOperatorDutyStatus? driverDutyStatus = null)
        {
            Start = start;
            End = end;
            this.EffectiveStatus = driverDutyStatus ?? default(HosOperatorDutyStatus);

        }

        public IEnumerable<DomainDutyTimeBlock> Insert(DomainDutyTimeBlock insertData)
        {
            // Strictly inside: this block 08:00–12:00 with insert 09:00–10:00 gives 08:00–09:00
            // and 10:00–12:00 in this status, around the inserted instance itself.
            if (ContainsWithin(insertData)) return new[] { new DomainDutyTimeBlock(this.Start, insertData.Start, this.EffectiveStatus), insertData, new DomainDutyTimeBlock(insertData.End, this.End, this.EffectiveStatus) };
            if (IsContainedBy(insertData))
            {
                // The insert covers this block, so the block keeps its own bounds and only takes
                // the insert's status, changed in place.
                this.EffectiveStatus = insertData.EffectiveStatus;
                return new[] { this };
            }

            if (HasOverlap(insertData))
            {
                // Splits at the insert's edge that falls inside this block and keeps this block's
                // overall bounds. This block 08:00–12:00 with insert 10:00–14:00 gives 08:00–10:00
                // in this status and 10:00–12:00 in the insert's status. Insert 06:00–10:00 gives
                // the reverse. With equal starts the insert counts as the earlier block.
                var earlier = this.Start < insertData.Start ? this : insertData;
                var later = (this == earlier ? insertData : this);
                var splitTime = (this == earlier ? later.Start : earlier.End);
                return new[] { new DomainDutyTimeBlock(this.Start, splitTime, earlier.EffectiveStatus), new DomainDutyTimeBlock(splitTime, this.End, later.EffectiveStatus) };
            }
            return new[] { this };
        }

        public bool HasOverlap(DomainDutyTimeBlock other)
        {
            return (other.End > this.Start) && (this.End > other.Start);
        }

        public bool Contains(DomainDutyTimeBlock other)
        {
            return (this.Start <= other.Start && other.End <= this.End);
        }
        /// <summary>
        /// Unlike Contains, both edges must be strictly inside, so an insert that shares an edge
        /// with this block goes to Insert's overlap branch instead.
        /// </summary>
        public bool ContainsWithin(DomainDutyTimeBlock other)
        {
            return (this.Start < other.Start && other.End < this.End);
        }


        public bool IsContainedBy(DomainDutyTimeBlock other)
        {
            return (other.Start <= this.Start && this.End <= other.End);
        }

        public IEnumerable<DomainDutyTimeBlock> Remove(DateTimeOffset interruptionStart, DateTimeOffset interruptionEnd)
        {
            // An interruption within bounds, edges included, gives two new blocks, which can be
            // zero-length: removing 08:00–10:00 from 08:00–12:00 gives 08:00–08:00 and
            // 10:00–12:00.
            if (interruptionStart >= Start && interruptionEnd <= End) return new[] { new DomainDutyTimeBlock(Start, interruptionStart, EffectiveStatus), new DomainDutyTimeBlock(interruptionEnd, End, EffectiveStatus) };
            if ((interruptionStart >= Start && interruptionStart < End) || (interruptionEnd > Start && interruptionEnd <= End) || (interruptionStart <= Start && interruptionEnd >= End))
            {
                if (interruptionStart <= Start && interruptionEnd >= End) return new DomainDutyTimeBlock[0];
                // Otherwise one edge is trimmed in place. An interruption running past End moves
                // End back to the interruption's start, and one starting before Start moves Start
                // up to the interruption's end.
                if (interruptionStart >= Start && interruptionEnd > End)
                {
                    End = interruptionStart;
                }
                else if (interruptionStart < Start && interruptionEnd <= End)
                {
                    Start = interruptionEnd;
                }
            }

            return new[] { this };
        }

        private DateTimeOffset Max(DateTimeOffset a, DateTimeOffset b)
        {
            if (a.Offset != b.Offset) Log.Warning($"Performing calculation with non matching timezones - could be a sign not everything is recorded in UTC");
            return new DateTimeOffset(Math.Max(a.Ticks, b.Ticks), a.Offset);
        }

        private DateTimeOffset Min(DateTimeOffset a, DateTimeOffset b)
        {
            if (a.Offset != b.Offset) Log.Warning($"Performing calculation with non matching timezones - could be a sign not everything is recorded in UTC");
            return new DateTimeOffset(Math.Min(a.Ticks, b.Ticks), a.Offset);
        }


    }
}
