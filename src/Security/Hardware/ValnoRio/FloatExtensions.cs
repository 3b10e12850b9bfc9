/*
 * Converts between decimals and 32-character bit strings in the single-precision float layout: a
 * sign character, 8 exponent bits with bias 127, and 23 mantissa bits. It also reads SMValue
 * readings as typed values. When a reading's Vt is not 1, its integer Value is treated as the raw
 * bit pattern of a float. That pattern is written as a 32-digit binary string and decoded by
 * ToDecimal. The collection helpers find readings by their Para number.
 */
using System.Collections.Generic;
using System.Linq;
using VelraTro.Security.Hardware.ValnoRio;

namespace System
{
    internal static class FloatExtensions
    {
        internal static string ToBinary(this decimal value)
        {
            if (value == 0m)
            {
                // Zero gets all 32 characters '0', because normalisation below would never end for
                // it.
                return new string('0', 32);
            }
            char[] arr = new char[32];
            if (value < 0m)
            {
                arr[0] = '1';
                value = -value;
            }
            else
            {
                arr[0] = '0';
            }
            int exponent = 0;
            if (value >= 1m)
            {
                while (value >= 2m)
                {
                    exponent++;
                    value = value / 2m;
                }
            }
            else
            {
                // For values below 1, the count of doublings n becomes 256 - n, so adding 127 and
                // keeping the low 8 bits gives 127 - n. For example, 0.5 needs n = 1, which gives
                // 382, and its low byte is 126 (01111110).
                while (value < 1m)
                {
                    exponent++;
                    value = value * 2m;
                }
                exponent = 128 - exponent + 128;
            }
            exponent = exponent + 127;
            // Writes the low 8 bits of the biased exponent, least significant bit into position 8.
            // Higher bits are dropped.
            for (int bit = 8; bit >= 1; bit--)
            {
                if (exponent % 2 == 0)
                {
                    arr[bit] = '0';
                }
                else
                {
                    arr[bit] = '1';
                }
                exponent /= 2;
            }
            // Removes the implicit leading 1. The 23 mantissa bits are then filled greedily with
            // weights 1/2, 1/4 and so on, which truncates rather than rounds.
            value = value - 1m;
            decimal weight = 1m;
            for (int bit = 9; bit < 32; bit++)
            {
                weight /= 2m;
                if (value >= weight)
                {
                    value -= weight;
                    arr[bit] = '1';
                }
                else
                {
                    arr[bit] = '0';
                }
            }
            return new string(arr);
        }

        internal static decimal ToDecimal(this string value)
        {
            char[] arr = new char[32];
            for (int bit = 0; bit < 32; bit++)
            {
                arr[bit] = value[bit];
            }
            decimal result = 1m;
            decimal weight = 1m;
            for (int bit = 9; bit < 32; bit++)
            {
                weight /= 2m;
                if (arr[bit] == '1')
                {
                    result += weight;
                }
            }
            int exponent = 0;
            int bitValue = 1;
            for (int bit = 8; bit >= 1; bit--)
            {
                if (arr[bit] == '1')
                {
                    exponent = exponent + bitValue;
                }
                bitValue *= 2;
            }
            // Both branches give the stored exponent minus 127. For example, stored 126 goes 382,
            // then 255, then 1, then -1.
            if (exponent >= 127)
            {
                exponent = exponent - 127;
            }
            else
            {
                exponent = exponent + 256;
                exponent = exponent - 127;
                exponent = 128 - (exponent - 128);
                exponent = exponent * -1;
            }
            if (arr[0] == '1')
            {
                result = -result;
            }
            // The sign is applied before scaling. The power of two is computed as a double and
            // cast to decimal.
            result *= (decimal)Math.Pow(2, exponent);
            return result;
        }

        internal static TValue Convert<TValue>(this SMValue value)
        {
            TValue result = default(TValue);
            if (value != null)
            {
                if (value.Vt == 1)
                {
                    result = value.Value.ChangeType<TValue>();
                }
                else
                {
                    // Convert.ToString(int, 2) gives the two's-complement bits, so negative Values
                    // keep a sign bit of 1. PadLeft restores leading zeros. For example, Value
                    // 1065353216 has exponent bits 01111111 and an empty mantissa, which yields 1.
                    result = System.Convert.ToString(value.Value, 2).PadLeft(32, '0').ToDecimal().ChangeType<TValue>();
                }
            }
            return result;
        }

        internal static TValue Convert<TValue>(this IEnumerable<SMValue> items, int parameter)
        {
            // Takes the first reading with that Para. If none matches, the default of TValue is
            // returned.
            SMValue smv = items.FirstOrDefault(v => v.Para == parameter);
            if (smv == null)
            {
                return default(TValue);
            }
            return smv.Convert<TValue>();
        }

        internal static System.DateTime GetDateTime(this IEnumerable<SMValue> items, int port)
        {
            var list = new List<System.DateTime>();
            // Port p owns Para 100+p, 101+p and 102+p, which is the same grouping ToScrewNutDevice
            // uses. The latest of the three times is returned.
            list.Add(items.FirstOrDefault(v => v.Para == 100 + port).Time);
            list.Add(items.FirstOrDefault(v => v.Para == 101 + port).Time);
            list.Add(items.FirstOrDefault(v => v.Para == 102 + port).Time);
            return list.Max(t => t);
        }
    }
}
