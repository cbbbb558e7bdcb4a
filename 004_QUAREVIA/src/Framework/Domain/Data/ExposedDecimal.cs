/*
 * Splits a decimal into the four 32-bit words returned by Decimal.GetBits: three words of unsigned
 * magnitude, plus a sign flag and a power-of-ten scale. TryRadix10Conversion rebuilds the value as
 * an Int64 mantissa and a base-10 exponent, but only when the magnitude fits in 63 bits.
 * GetPrecision reads only the scale, without building a struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Framework.Domain.Data
{
    [SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverridingValueTypeEquals", Justification = "For internal use only, not for object-comparison use.")]
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "No disposable fields/properties.")]
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto, Pack=2)]
    public struct ExposedDecimal
    {
        /// <summary>
        /// In the fourth word the sign is the top bit and the scale sits in bits 16 to 23; the
        /// other bits of that word are zero.
        /// </summary>
        private const Int32 DECIMAL_SIGN_MASK   = unchecked((Int32)0x80000000);
        private const Int32 DECIMAL_SCALE_MASK  = 0x00FF0000;
        private const Int32 DECIMAL_SCALE_SHIFT = 16;

        // The highest 3 Int32 are just a little-endian bignum.
        public readonly Int32 high;
        public readonly Int32 mid;
        public readonly Int32 low;
        // The final Int32 consists of the sign and scale only.
        public readonly Boolean sign;
        public readonly Byte scale;
        
        public ExposedDecimal(Decimal val)
        {
            Int32[] bits = Decimal.GetBits(val);

            // For -1.25m, GetBits gives low = 125, mid = 0 and high = 0, with the sign bit set and
            // a scale of 2, so sign is true and scale is 2.
            this.sign   =  (bits[3] & DECIMAL_SIGN_MASK) == DECIMAL_SIGN_MASK;
            this.scale  = (Byte) ((bits[3] & DECIMAL_SCALE_MASK) >> DECIMAL_SCALE_SHIFT);
            this.high   = bits[2];
            this.mid    = bits[1];
            this.low    = bits[0];
        }


        
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "use out for QUAREVIA compatibility")]
        public static Byte GetPrecision(ref Decimal val)
        {
            // Returns the stored scale, meaning the digits after the decimal point, not the count
            // of significant digits: 1.50m gives 2 and 150m gives 0. The ref overload does not
            // change its argument.
            const byte decimalScaleShift = 16;
            const int decimalScaleMask = 0x00FF0000;
            
            Int32[] bits = Decimal.GetBits(val);
            return (Byte)((bits[3] & decimalScaleMask) >> decimalScaleShift);
        }

        public static Byte GetPrecision(Decimal val)
        {
            const byte decimalScaleShift = 16;
            const int decimalScaleMask = 0x00FF0000;

            Int32[] bits = Decimal.GetBits(val);
            return (Byte)((bits[3] & decimalScaleMask) >> decimalScaleShift);
        }

        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "use out for QUAREVIA compatibility")]
        [SuppressMessage("Microsoft.Common.Common", "CA1804:DoNotUseSystemDecimalExcept", Justification = "Intentional optimized arithmetic.")]
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "Zero-initialized for clarity.")]
        public Boolean TryRadix10Conversion(out Int64 mantissa, out Int32 exponent)
        {
            mantissa = 0;
            exponent = 0;

            // A non-zero high word means the magnitude is at least 2^64.
            if (this.high != 0)
            {
                // Indicate this Decimal is too big for our Int64
                return false;
            }

            // Casting through UInt32 first stops a negative Int32 word from being sign-extended
            // into the upper 32 bits.
            UInt64 lowLong = (UInt32) this.low;
            UInt64 midLong = (UInt32) this.mid;

            UInt64 value = lowLong + (midLong << 32);
            // Anything above Int64.MaxValue has bit 63 set and cannot be held as a positive Int64.
            if (value > Int64.MaxValue)
            {
                // the MSB is set, which means this Decimal is too big for our Int64
                return false;
            }

            // And now this actually is the mantissa
            mantissa = (Int64) value;
            if (this.sign)
            {
                // The mantissa is at most Int64.MaxValue here, so negating it cannot overflow.
                mantissa = -mantissa;
            }

            // The value equals mantissa × 10^exponent; -1.25m gives mantissa -125 and exponent -2.
            exponent = -this.scale;

            return true;
        }
    }
}
