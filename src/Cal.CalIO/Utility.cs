using System;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

namespace Cal.CalIO
{
    // Level conversions between stimulus percent and code values (8/10 bit, full or video range), reflection and bit-array helpers.
    public static partial class Utility
    {
        /// <summary>Lowest and highest code of a signal: 0-255 / 16-235 at 8 bits, 0-1023 / 64-940 at 10 bits.</summary>
        public static void GetBitRange(bool is8Bit, bool isVideoLevels, out int min, out int max)
        {
            if (is8Bit)
            {
                min = isVideoLevels ? 16 : 0;
                max = isVideoLevels ? 235 : 255;
            }
            else
            {
                min = isVideoLevels ? 64 : 0;
                max = isVideoLevels ? 940 : 1023;
            }
        }

        /// <summary>The code value of a stimulus percent (0..100).</summary>
        public static int GetBitFromPercent(double percent, bool is8Bit, bool isVideoLevels)
        {
            int min, max;
            GetBitRange(is8Bit, isVideoLevels, out min, out max);
            return (int)Math.Round(min + percent / 100.0 * (max - min), MidpointRounding.AwayFromZero);
        }

        /// <summary>The stimulus percent of a code value, exact.</summary>
        public static double GetPercentFromBit(int bit, bool is8Bit, bool isVideoLevels)
        {
            int min, max;
            GetBitRange(is8Bit, isVideoLevels, out min, out max);
            return (bit - min) * 100.0 / (max - min);
        }

        /// <summary>The stimulus percent of a code value rounded to one decimal.</summary>
        public static double GetPercentRoundedFromBit(int bit, bool is8Bit, bool isVideoLevels)
        {
            return Math.Round(GetPercentFromBit(bit, is8Bit, isVideoLevels), 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>The property a lambda such as (p) => p.Name reads.</summary>
        public static PropertyInfo GetPropertyInfo<TSource, TValue>(object source, Expression<Func<TSource, TValue>> propertyLambda)
        {
            Expression body = propertyLambda.Body;
            if (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            var property = (body as MemberExpression)?.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException($"Expression '{propertyLambda}' does not refer to a property.");
            return property;
        }

        /// <summary>True when both arrays have the same length and bits.</summary>
        public static bool CompareBitArrays(BitArray a, BitArray b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }
    }
}
