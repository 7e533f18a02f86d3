/*
 * Contains a byte-array equality check that reads the arrays through pointers, and an integer
 * percentage helper.
 */
using System;

namespace LinkerObjects
{
    public static class LinkFunctions
    {
        /// <summary>
        /// Compares 8 bytes at a time and then the 4-, 2- and 1-byte remainder picked by the
        /// length's low bits. For length 13 that is one long, then an int (13&amp;4), then one byte
        /// (13&amp;1). Null or different-length arrays return false.
        /// </summary>
        public unsafe static bool UnsafeCompare(byte[] a1, byte[] a2)
        {
            if (a1 == null || a2 == null || a1.Length != a2.Length)
                return false;
            fixed (byte* p1 = a1, p2 = a2)
            {
                byte* x1 = p1, x2 = p2;
                int l = a1.Length;
                for (int i = 0; i < l / 8; i++, x1 += 8, x2 += 8)
                    if (*((long*)x1) != *((long*)x2)) return false;
                if ((l & 4) != 0) { if (*((int*)x1) != *((int*)x2)) return false; x1 += 4; x2 += 4; }
                if ((l & 2) != 0) { if (*((short*)x1) != *((short*)x2)) return false; x1 += 2; x2 += 2; }
                if ((l & 1) != 0) if (*x1 != *x2) return false;
                return true;
            }
        }
 
        /// <summary>
        /// The decimal result is truncated toward zero: 1 of 3 gives 33. A sum of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static Int32 CalcPercent(int i, int sum)
        {
            return (int)(decimal.Divide(i, sum) * 100);
        }

    }
}
