using System.Collections.Generic;
using System.Linq;
using VelraTro.Security.Hardware.ValnoRio;

namespace System
{
    internal static class FloatExtensions
    {
        internal static string ToBinary(this decimal value)
        {
            if (value == decimal.Zero)
            {
                return new string('0', 32);
            }
            char[] arr = new char[32];
            if (value < decimal.Zero)
            {
                arr[0] = '1';
                value = value * decimal.MinusOne;
            }
            else
            {
                arr[0] = '0';
            }
            int temp = 0;
            if (value >= decimal.One)
            {
                while (value >= new decimal(2))
                {
                    temp++;
                    value = value / new decimal(2);
                }
            }
            else
            {
                while (value < decimal.One)
                {
                    temp++;
                    value = value * new decimal(2);
                }
                temp = 128 - temp + 128;
            }
            temp = temp + 127;
            for (int temp0 = 8; temp0 >= 1; temp0--)
            {
                if (temp % 2 == 0)
                {
                    arr[temp0] = '0';
                }
                else
                {
                    arr[temp0] = '1';
                }
                temp /= 2;
            }
            value = value - decimal.One;
            decimal tempValue = decimal.One;
            for (int temp0 = 9; temp0 < 32; temp0++)
            {
                tempValue /= new decimal(2);
                if (value >= tempValue)
                {
                    value -= tempValue;
                    arr[temp0] = '1';
                }
                else
                {
                    arr[temp0] = '0';
                }
            }
            return new string(arr);
        }

        internal static decimal ToDecimal(this string value)
        {
            char[] arr = new char[32];
            for (int temp = 0; temp < 32; temp++)
            {
                arr[temp] = value[temp];
            }
            decimal result = decimal.One;
            decimal resultTemp = decimal.One;
            for (int temp = 9; temp < 32; temp++)
            {
                resultTemp /= new decimal(2);
                if (arr[temp] == '1')
                {
                    result += resultTemp;
                }
            }
            int result2 = 0;
            int temp0 = 1;
            for (int temp = 8; temp >= 1; temp--)
            {
                if (arr[temp] == '1')
                {
                    result2 = result2 + temp0;
                }
                temp0 *= 2;
            }
            if (result2 >= 127)
            {
                result2 = result2 - 127;
            }
            else
            {
                result2 = result2 + 256;
                result2 = result2 - 127;
                result2 = 128 - (result2 - 128);
                result2 = result2 * -1;
            }
            if (arr[0] == '1')
            {
                result = result * decimal.MinusOne;
            }
            result *= (decimal)System.Math.Pow(2, result2);
            return result;
        }

        internal static TValue Convert<TValue>(this SMValue value)
        {
            TValue result = default(TValue);
            if (value != null)
            {
                if (value.Vt == 1)
                {
                    result = System.ObjectExtentions.ChangeType<TValue>(value.Value);
                }
                else
                {
                    result = System.ObjectExtentions.ChangeType<TValue>(System.Convert.ToString(value.Value, 2).PadLeft(32, '0').ToDecimal());
                }
            }
            return result;
        }

        internal static TValue Convert<TValue>(this IEnumerable<SMValue> items, int parameter)
        {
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
            list.Add(items.FirstOrDefault(v => v.Para == 100 + port).Time);
            list.Add(items.FirstOrDefault(v => v.Para == 101 + port).Time);
            list.Add(items.FirstOrDefault(v => v.Para == 102 + port).Time);
            return list.Max(t => t);
        }
    }
}
