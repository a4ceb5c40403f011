/*
 * Stores angles as scaled integer counts of a degree. MicroSpan keeps signed millionths in an
 * Int32, MilliSpan keeps signed thousandths in an Int24, and CompactMilliSpan keeps unsigned
 * thousandths in a UInt16Pair. Each struct encodes an Angle4 by multiplying its degrees by the
 * scale and truncating. It decodes through ToQuantity by multiplying one scaled step of a degree
 * by the stored count. ToString, Value and the arithmetic helpers all read FixedPoint, the decoded
 * raw count, and work on raw counts directly.
 */
using System;

namespace Routing
{
    internal struct MicroSpan
    {
        private Int32 value;
        /// <summary>
        /// Counts per degree; ToString splits the raw count by it into whole degrees and a
        /// six-digit fraction.
        /// </summary>
        private const int Divisor = 1000000;

        public MicroSpan(int valueToEncode)
        {
            this.value = Int32.FromInt32(
                valueToEncode);
        }

        public MicroSpan(Angle4 angle)
        {
            // The cast truncates toward zero, so 1.2345678 degrees becomes 1234567; parts smaller
            // than a millionth are dropped rather than rounded.
            int raw = (int)(angle.Degrees * 1e6);
            this.value = Int32.FromInt32(
                raw);
        }

        public override string ToString()
        {
            // Integer division and remainder truncate toward zero: for a count of -1500000 this
            // gives -1 and, after Math.Abs, 500000.
            int NoDecimal = this.FixedPoint / Divisor;
            int Decimal = Math.Abs(
                this.FixedPoint % Divisor);
            string DecimalPadded = Decimal.ToString().PadLeft(
                6,
                '0');
            // The sign is added by hand because any count from -999999 to -1 has a whole part of
            // 0, which would print without a minus; -500000 therefore formats as whole part "-0"
            // and fraction "500000".
            return string.Format(ResourceStrings.GetString(82289), (this.FixedPoint < 0 ? "-" : "") + Math.Abs(NoDecimal), DecimalPadded);
        }

        /// <summary>
        /// Wraps the Angle4 constructor, which reads the angle's degrees; the Value setter
        /// re-encodes through it.
        /// </summary>
        public static MicroSpan FromSeconds(Angle4 angle)
        {
            return new MicroSpan(angle);
        }

        public int FixedPoint => Int32.ToInt32(
            this.value);

        public double Value
        {
            get => this.ToQuantity().Degrees;
            // Assignment re-encodes, so the stored value is truncated to the scale: setting
            // 1.0000005 stores 1000000 and reads back as about 1.0.
            set => this = FromSeconds(Angle4.FromDegrees((double?)value));
        }

        /// <summary>
        /// Builds one millionth of a degree and scales it by the raw count, so a count of 2500000
        /// yields 2.5 degrees.
        /// </summary>
        public Angle4 ToQuantity()
        {
            return Angle4.Multiply(
                Angle4.Multiply(Angle4.OneDegree, 1e-6),
                (double)this.FixedPoint);
        }

        public static MicroSpan Multiply(MicroSpan a, uint b)
        {
            // An int times a uint promotes both operands to long, so the product is exact here;
            // the check below then rejects results outside the int range, e.g. 3000000 * 1000.
            long product = a.FixedPoint * b;
            if (product > int.MaxValue || product < int.MinValue)
            {
                throw new ArithmeticException(ResourceStrings.GetString(82306));
            }

            return new MicroSpan((int)product);
        }

        public static MicroSpan Add(MicroSpan a, MicroSpan b)
        {
            // Adds raw counts, which is exact because both sides share one scale: 1.5 plus 0.25
            // degrees is 1500000 + 250000 = 1750000.
            return new MicroSpan(a.FixedPoint + b.FixedPoint);
        }
    }

    /// <summary>
    /// Same encoding as MicroSpan at 1000 counts per degree, with the count held in an Int24.
    /// </summary>
    internal struct MilliSpan
    {
        private Int24 value;
        private const int Divisor = 1000;

        public MilliSpan(int valueToEncode)
        {
            this.value = Int24.FromInt32(
                valueToEncode);
        }

        public MilliSpan(Angle4 angle)
        {
            // Truncates to whole thousandths: 12.3456 degrees gives 12345.
            int raw = (int)(angle.Degrees * 1000d);
            this.value = Int24.FromInt32(
                raw);
        }

        public override string ToString()
        {
            int NoDecimal = this.FixedPoint / Divisor;
            int Decimal = Math.Abs(
                this.FixedPoint % Divisor);
            string DecimalPadded = Decimal.ToString().PadLeft(
                3,
                '0');
            // A count of -250 needs the explicit minus because its whole part is 0, and its
            // fraction stays "250"; a count of 5 pads to "005".
            return string.Format(ResourceStrings.GetString(82289), (this.FixedPoint < 0 ? "-" : "") + Math.Abs(NoDecimal), DecimalPadded);
        }

        public static MilliSpan FromSeconds(Angle4 angle)
        {
            return new MilliSpan(angle);
        }

        public int FixedPoint => Int24.ToInt32(
            this.value);

        public double Value
        {
            get => this.ToQuantity().Degrees;
            set => this = FromSeconds(Angle4.FromDegrees((double?)value));
        }

        /// <summary>
        /// Returns the same decoded degrees as Value.
        /// </summary>
        public double UnitValue => Value;

        public Angle4 ToQuantity()
        {
            return Angle4.Multiply(
                Angle4.Multiply(Angle4.OneDegree, 0.001),
                (double)this.FixedPoint);
        }

        public static MilliSpan Multiply(MilliSpan a, uint b)
        {
            // The product is computed in long and checked against the int range before it is
            // passed to the Int24 constructor.
            long product = a.FixedPoint * b;
            if (product > int.MaxValue || product < int.MinValue)
            {
                throw new ArithmeticException(ResourceStrings.GetString(82306));
            }

            return new MilliSpan((int)product);
        }

        public static MilliSpan Add(MilliSpan a, MilliSpan b)
        {
            return new MilliSpan(a.FixedPoint + b.FixedPoint);
        }
    }

    /// <summary>
    /// Unsigned variant at 1000 counts per degree: a ushort count spans 0 to 65.535 degrees.
    /// </summary>
    internal struct CompactMilliSpan
    {
        private UInt16Pair value;
        private const int Divisor = 1000;

        public CompactMilliSpan(ushort valueToEncode)
        {
            this.value = UInt16Pair.FromUInt16(
                valueToEncode);
        }

        public CompactMilliSpan(Angle4 angle)
        {
            // Truncates like MilliSpan; because the target is ushort, only angles from 0 to 65.535
            // degrees map to their own count.
            ushort raw = (ushort)(angle.Degrees * 1000d);
            this.value = UInt16Pair.FromUInt16(
                raw);
        }

        public override string ToString()
        {
            int NoDecimal = this.FixedPoint / Divisor;
            int Decimal = Math.Abs(
                this.FixedPoint % Divisor);
            string DecimalPadded = Decimal.ToString().PadLeft(
                3,
                '0');
            // No sign prefix is needed because the count is never negative; 65535 formats as whole
            // part 65 and fraction "535".
            return string.Format(ResourceStrings.GetString(82289), NoDecimal, DecimalPadded);
        }

        public static CompactMilliSpan FromSeconds(Angle4 angle)
        {
            return new CompactMilliSpan(angle);
        }

        public ushort FixedPoint => UInt16Pair.ToUInt16(
            this.value);

        public double Value
        {
            get => this.ToQuantity().Degrees;
            set => this = FromSeconds(Angle4.FromDegrees((double?)value));
        }

        public double UnitValue => Value;

        public Angle4 ToQuantity()
        {
            return Angle4.Multiply(
                Angle4.Multiply(Angle4.OneDegree, 0.001),
                (double)this.FixedPoint);
        }

        public static CompactMilliSpan Multiply(CompactMilliSpan a, uint b)
        {
            long product = a.FixedPoint * b;
            // Products above 65535 are rejected before the narrowing cast to ushort.
            if (product > ushort.MaxValue || product < 0)
            {
                throw new ArithmeticException(ResourceStrings.GetString(82306));
            }

            return new CompactMilliSpan((ushort)product);
        }

        public static CompactMilliSpan Add(CompactMilliSpan a, CompactMilliSpan b)
        {
            // A total over 65535 throws instead of wrapping, as in Multiply.
            return new CompactMilliSpan(checked((ushort)(a.FixedPoint + b.FixedPoint)));
        }
    }
}
