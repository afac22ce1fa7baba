/*
 * Six value types each hold a set of flags and start/end fields and convert them to and from one
 * or two packed integer blocks. Each constructor splits the given int or ints into booleans and
 * small unsigned numbers through BitUtil.GetSection. GetBytes, or GetStartBytes and GetEndBytes,
 * rebuilds the same layout with BitUtil.SetSection and returns its low three or four bytes in
 * big-endian order. The static BitSection fields are the single description of each layout, shared
 * by reading and writing, so moving a field means changing only its section. Types built from two
 * blocks keep their flags in the start block alone.
 */
namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Layout of the 32-bit block, high to low: bit 31 ExcludeDate, bits 24–30 StartDay, bit 23
    /// unused, bits 16–22 EndDay, bits 8–15 StartTime, bits 0–7 EndTime. Days read back as 0 to 127
    /// and times as 0 to 255.
    /// </summary>
    [Unobfuscated]
    public struct DayOfMonthConstraint
    {
        private const int __dayBitLength = 7;
        private const int __timeBitLength = 8;
        /// <summary>
        /// Bit derives from BitSection, so a one-bit flag uses the same helpers as the wider
        /// fields. Reading bit 31 still yields only true or false although it is the int's sign
        /// bit, because GetSection masks after the arithmetic shift.
        /// </summary>
        private static readonly BitSection __excludeDateSection = new Bit(31);
        private static readonly BitSection __startDaySection = new BitSection(24, __dayBitLength);
        private static readonly BitSection __endDaySection = new BitSection(16, __dayBitLength);
        private static readonly BitSection __startTimeSection = new BitSection(8, __timeBitLength);
        private static readonly BitSection __endTimeSection = new BitSection(0, __timeBitLength);

        /// <summary>
        /// Number of low-order bytes GetBytes keeps; four here because the layout reaches bit 31.
        /// </summary>
        static readonly int __blockByteLength = 4;

        public bool ExcludeDate;
        public int StartDay, StartTime, EndDay, EndTime;

        /// <summary>
        /// Any int is accepted with no range or ordering check, so StartDay may be zero or larger
        /// than EndDay.
        /// </summary>
        public DayOfMonthConstraint(int blockValue)
        {
            ExcludeDate = BitUtil.GetBoolSection(blockValue, __excludeDateSection);
            StartDay = BitUtil.GetSection(blockValue, __startDaySection);
            EndDay = BitUtil.GetSection(blockValue, __endDaySection);
            StartTime = BitUtil.GetSection(blockValue, __startTimeSection);
            EndTime = BitUtil.GetSection(blockValue, __endTimeSection);
        }

        /// <summary>
        /// Fields are ORed into a zeroed int and returned big-endian. For example, ExcludeDate
        /// true, StartDay 5, EndDay 20, StartTime 8 and EndTime 17 give 0x85140811, which becomes
        /// the bytes 85 14 08 11. The call order does not matter because the sections do not
        /// overlap and each SetSection clears its own bits first.
        /// </summary>
        public byte[] GetBytes()
        {
            var value = 0;
            value = BitUtil.SetBoolSection(value, ExcludeDate, __excludeDateSection);
            // Values must fit their section width, because SetSection shifts them in without
            // masking. A StartDay of 128 would land on bit 31 and set ExcludeDate.
            value = BitUtil.SetSection(value, StartDay, __startDaySection);
            value = BitUtil.SetSection(value, StartTime, __startTimeSection);
            value = BitUtil.SetSection(value, EndDay, __endDaySection);
            value = BitUtil.SetSection(value, EndTime, __endTimeSection);
            return BitUtil.ToByteArray(value, __blockByteLength);
        }
    }

    /// <summary>
    /// Two 24-bit blocks, high to low: bit 23 ExcludeDate, bit 22 FromEnd, bits 16–21 day (0–63),
    /// bits 8–15 month, bits 0–7 time. The start block and end block use the same day, month and
    /// time sections.
    /// </summary>
    [Unobfuscated]
    public struct DayOfMonthOfYearConstraint
    {
        private const int __dayBitLength = 6;
        private const int __monthBitLength = 8;
        private const int __timeBitLength = 8;
        private static readonly BitSection __excludeDateSection = new Bit(23);
        private static readonly BitSection __fromEndSection = new Bit(22);
        private static readonly BitSection __daySection = new BitSection(16, __dayBitLength);
        private static readonly BitSection __monthSection = new BitSection(8, __monthBitLength);
        private static readonly BitSection __timeSection = new BitSection(0, __timeBitLength);

        /// <summary>
        /// Three bytes suffice because no section reaches above bit 23, so ToByteArray drops the
        /// top byte.
        /// </summary>
        static readonly int __blockByteLength = 3;

        public bool ExcludeDate, FromEnd;
        public int StartDay, StartMonth, StartTime, EndDay, EndMonth, EndTime;

        /// <summary>
        /// ExcludeDate and FromEnd come only from startBlockValue. Bits 22 and 23 of endBlockValue
        /// are ignored, and bits above 23 in either block are never read.
        /// </summary>
        public DayOfMonthOfYearConstraint(int startBlockValue, int endBlockValue)
        {
            ExcludeDate = BitUtil.GetBoolSection(startBlockValue, __excludeDateSection);
            FromEnd = BitUtil.GetBoolSection(startBlockValue, __fromEndSection);
            StartDay = BitUtil.GetSection(startBlockValue, __daySection);
            StartMonth = BitUtil.GetSection(startBlockValue, __monthSection);
            StartTime = BitUtil.GetSection(startBlockValue, __timeSection);
            EndDay = BitUtil.GetSection(endBlockValue, __daySection);
            EndMonth = BitUtil.GetSection(endBlockValue, __monthSection);
            EndTime = BitUtil.GetSection(endBlockValue, __timeSection);
        }

        public byte[] GetStartBytes()
        {
            var value = 0;
            value = BitUtil.SetBoolSection(value, ExcludeDate, __excludeDateSection);
            value = BitUtil.SetBoolSection(value, FromEnd, __fromEndSection);
            value = BitUtil.SetSection(value, StartDay, __daySection);
            value = BitUtil.SetSection(value, StartMonth, __monthSection);
            value = BitUtil.SetSection(value, StartTime, __timeSection);
            return BitUtil.ToByteArray(value, __blockByteLength);
        }

        /// <summary>
        /// The end block carries no flags, so bits 22 and 23 are always zero here.
        /// </summary>
        public byte[] GetEndBytes()
        {
            var value = 0;
            value = BitUtil.SetSection(value, EndDay, __daySection);
            value = BitUtil.SetSection(value, EndMonth, __monthSection);
            value = BitUtil.SetSection(value, EndTime, __timeSection);
            return BitUtil.ToByteArray(value, __blockByteLength);
        }
    }

    /// <summary>
    /// Single 32-bit block: bit 31 ExcludeDate, bit 30 FromEnd, bits 27–29 StartWeek, bits 24–26
    /// StartDay, bits 22–23 unused, bits 19–21 EndWeek, bits 16–18 EndDay, bits 8–15 StartTime,
    /// bits 0–7 EndTime. Week and day fields hold 0 to 7.
    /// </summary>
    [Unobfuscated]
    public struct DayOfWeekOfMonthConstraint
    {
        private const int __dayBitLength = 3;
        private const int __weekBitLength = 3;
        private const int __timeBitLength = 8;
        private static readonly BitSection __excludeDateSection = new Bit(31);
        private static readonly BitSection __fromEndSection = new Bit(30);
        private static readonly BitSection __startWeekSection = new BitSection(27, __weekBitLength);
        private static readonly BitSection __startDaySection = new BitSection(24, __dayBitLength);
        private static readonly BitSection __endWeekSection = new BitSection(19, __weekBitLength);
        private static readonly BitSection __endDaySection = new BitSection(16, __dayBitLength);
        private static readonly BitSection __startTimeSection = new BitSection(8, __timeBitLength);
        private static readonly BitSection __endTimeSection = new BitSection(0, __timeBitLength);

        static readonly int __blockByteLength = 4;

        public bool ExcludeDate, FromEnd;
        public int StartDay, StartWeek, StartTime, EndDay, EndWeek, EndTime;

        public DayOfWeekOfMonthConstraint(int blockValue)
        {
            ExcludeDate = BitUtil.GetBoolSection(blockValue, __excludeDateSection);
            FromEnd = BitUtil.GetBoolSection(blockValue, __fromEndSection);
            StartWeek = BitUtil.GetSection(blockValue, __startWeekSection);
            StartDay = BitUtil.GetSection(blockValue, __startDaySection);
            StartTime = BitUtil.GetSection(blockValue, __startTimeSection);
            EndWeek = BitUtil.GetSection(blockValue, __endWeekSection);
            EndDay = BitUtil.GetSection(blockValue, __endDaySection);
            EndTime = BitUtil.GetSection(blockValue, __endTimeSection);
        }

        /// <summary>
        /// Example: FromEnd true, StartWeek 1, StartDay 2, EndWeek 1, EndDay 6, StartTime 0 and
        /// EndTime 24 pack to 0x4A0E0018, which becomes the bytes 4A 0E 00 18.
        /// </summary>
        public byte[] GetBytes()
        {
            var value = 0;
            value = BitUtil.SetBoolSection(value, ExcludeDate, __excludeDateSection);
            value = BitUtil.SetBoolSection(value, FromEnd, __fromEndSection);
            value = BitUtil.SetSection(value, StartWeek, __startWeekSection);
            value = BitUtil.SetSection(value, StartDay, __startDaySection);
            value = BitUtil.SetSection(value, StartTime, __startTimeSection);
            value = BitUtil.SetSection(value, EndWeek, __endWeekSection);
            value = BitUtil.SetSection(value, EndDay, __endDaySection);
            value = BitUtil.SetSection(value, EndTime, __endTimeSection);
            return BitUtil.ToByteArray(value, __blockByteLength);
        }
    }

    /// <summary>
    /// Start and end blocks of 24 bits each: bit 23 ExcludeDate, bits 16–22 day (0–127), bits 8–15
    /// week (0–255), bits 0–7 time. There is no FromEnd flag, so bit 23 is the only flag bit, and
    /// it is read from the start block alone.
    /// </summary>
    [Unobfuscated]
    public struct DayOfWeekOfYearConstraint
    {
        private const int __dayBitLength = 7;
        private const int __weekBitLength = 8;
        private const int __timeBitLength = 8;
        private static readonly BitSection __excludeDateSection = new Bit(23);
        private static readonly BitSection __daySection = new BitSection(16, __dayBitLength);
        private static readonly BitSection __weekSection = new BitSection(8, __weekBitLength);
        private static readonly BitSection __timeSection = new BitSection(0, __timeBitLength);

        static readonly int __blockByteLength = 3;

        public bool ExcludeDate;
        public int StartDay, StartWeek, StartTime, EndDay, EndWeek, EndTime;

        public DayOfWeekOfYearConstraint(int startBlockValue, int endBlockValue)
        {
            ExcludeDate = BitUtil.GetBoolSection(startBlockValue, __excludeDateSection);
            StartDay = BitUtil.GetSection(startBlockValue, __daySection);
            StartWeek = BitUtil.GetSection(startBlockValue, __weekSection);
            StartTime = BitUtil.GetSection(startBlockValue, __timeSection);
            EndDay = BitUtil.GetSection(endBlockValue, __daySection);
            EndWeek = BitUtil.GetSection(endBlockValue, __weekSection);
            EndTime = BitUtil.GetSection(endBlockValue, __timeSection);
        }

        public byte[] GetStartBytes()
        {
            var value = 0;
            value = BitUtil.SetBoolSection(value, ExcludeDate, __excludeDateSection);
            value = BitUtil.SetSection(value, StartDay, __daySection);
            value = BitUtil.SetSection(value, StartWeek, __weekSection);
            value = BitUtil.SetSection(value, StartTime, __timeSection);
            return BitUtil.ToByteArray(value, __blockByteLength);
        }

        /// <summary>
        /// Bit 23 stays zero in the end block, and its ExcludeDate position is ignored when read
        /// back.
        /// </summary>
        public byte[] GetEndBytes()
        {
            var value = 0;
            value = BitUtil.SetSection(value, EndDay, __daySection);
            value = BitUtil.SetSection(value, EndWeek, __weekSection);
            value = BitUtil.SetSection(value, EndTime, __timeSection);
            return BitUtil.ToByteArray(value, __blockByteLength);
        }
    }

    /// <summary>
    /// 32-bit block: bit 31 ExcludeDate, bit 30 FromEnd, bits 24–29 unused, bits 20–23 StartMonth,
    /// bits 16–19 EndMonth, bits 8–15 StartTime, bits 0–7 EndTime. Months are four bits wide, 0 to
    /// 15.
    /// </summary>
    [Unobfuscated]
    public struct MonthOfYearConstraint
    {
        private const int __monthBitLength = 4;
        private const int __timeBitLength = 8;
        private static readonly BitSection __excludeDateSection = new Bit(31);
        private static readonly BitSection __fromEndSection = new Bit(30);
        private static readonly BitSection __startMonthSection = new BitSection(20, __monthBitLength);
        private static readonly BitSection __endMonthSection = new BitSection(16, __monthBitLength);
        private static readonly BitSection __startTimeSection = new BitSection(8, __timeBitLength);
        private static readonly BitSection __endTimeSection = new BitSection(0, __timeBitLength);

        static readonly int __blockByteLength = 4;

        public bool ExcludeDate, FromEnd;
        public int StartMonth, StartTime, EndMonth, EndTime;

        public MonthOfYearConstraint(int blockValue)
        {
            ExcludeDate = BitUtil.GetBoolSection(blockValue, __excludeDateSection);
            FromEnd = BitUtil.GetBoolSection(blockValue, __fromEndSection);
            StartMonth = BitUtil.GetSection(blockValue, __startMonthSection);
            StartTime = BitUtil.GetSection(blockValue, __startTimeSection);
            EndMonth = BitUtil.GetSection(blockValue, __endMonthSection);
            EndTime = BitUtil.GetSection(blockValue, __endTimeSection);
        }

        public byte[] GetBytes()
        {
            var value = 0;
            value = BitUtil.SetBoolSection(value, ExcludeDate, __excludeDateSection);
            value = BitUtil.SetBoolSection(value, FromEnd, __fromEndSection);
            // A StartMonth of 16 or more spills into the unused bits from 24 up, which the
            // constructor never reads. For example, 16 would read back as 0.
            value = BitUtil.SetSection(value, StartMonth, __startMonthSection);
            value = BitUtil.SetSection(value, StartTime, __startTimeSection);
            value = BitUtil.SetSection(value, EndMonth, __endMonthSection);
            value = BitUtil.SetSection(value, EndTime, __endTimeSection);
            return BitUtil.ToByteArray(value, __blockByteLength);
        }
    }

    /// <summary>
    /// 24-bit block: bit 23 ExcludeDate, bit 22 FromEnd, bits 19–21 StartWeek, bits 16–18 EndWeek,
    /// bits 8–15 StartTime, bits 0–7 EndTime. It has the same week and time widths as
    /// DayOfWeekOfMonthConstraint but no day fields, so it fits in three bytes.
    /// </summary>
    [Unobfuscated]
    public struct WeekOfMonthConstraint
    {
        private const int __weekBitLength = 3;
        private const int __timeBitLength = 8;
        private static readonly BitSection __excludeDateSection = new Bit(23);
        private static readonly BitSection __fromEndSection = new Bit(22);
        private static readonly BitSection __startWeekSection = new BitSection(19, __weekBitLength);
        private static readonly BitSection __endWeekSection = new BitSection(16, __weekBitLength);
        private static readonly BitSection __startTimeSection = new BitSection(8, __timeBitLength);
        private static readonly BitSection __endTimeSection = new BitSection(0, __timeBitLength);

        static readonly int __blockByteLength = 3;

        public bool ExcludeDate, FromEnd;
        public int StartWeek, StartTime, EndWeek, EndTime;

        public WeekOfMonthConstraint(int blockValue)
        {
            ExcludeDate = BitUtil.GetBoolSection(blockValue, __excludeDateSection);
            FromEnd = BitUtil.GetBoolSection(blockValue, __fromEndSection);
            StartWeek = BitUtil.GetSection(blockValue, __startWeekSection);
            EndWeek = BitUtil.GetSection(blockValue, __endWeekSection);
            StartTime = BitUtil.GetSection(blockValue, __startTimeSection);
            EndTime = BitUtil.GetSection(blockValue, __endTimeSection);
        }

        public byte[] GetBytes()
        {
            var value = 0;
            value = BitUtil.SetBoolSection(value, ExcludeDate, __excludeDateSection);
            value = BitUtil.SetBoolSection(value, FromEnd, __fromEndSection);
            // Weeks above 7 overflow their three bits. A StartWeek of 8 lands on bit 22 and sets
            // FromEnd.
            value = BitUtil.SetSection(value, StartWeek, __startWeekSection);
            value = BitUtil.SetSection(value, EndWeek, __endWeekSection);
            value = BitUtil.SetSection(value, StartTime, __startTimeSection);
            value = BitUtil.SetSection(value, EndTime, __endTimeSection);
            return BitUtil.ToByteArray(value, __blockByteLength);
        }
    }
}
