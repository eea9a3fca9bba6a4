using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Small helpers used across the workflow: ForEach on sequences and arrays, BitArray counting/printing, real-number test.
    /// (The save-node helpers of this class live in ChildWindowSaved.cs.)
    /// </summary>
    public static partial class ExtensionMethods
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        public static void ForEach<T>(this T[] items, Action<T> action)
        {
            Array.ForEach(items, action);
        }

        public static int CountActiveBits(this BitArray bits)
        {
            int count = 0;
            foreach (bool bit in bits)
            {
                if (bit)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// One character per bit, index 0 first: '1' set, '0' clear.
        /// </summary>
        public static string BitArrayToString(this BitArray bits)
        {
            var text = new StringBuilder(bits.Length);
            foreach (bool bit in bits)
            {
                text.Append(bit ? '1' : '0');
            }
            return text.ToString();
        }

        public static bool IsARealNumber(this double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
