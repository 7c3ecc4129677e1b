/*
 * Maps an integer to a fixed negative code through a lookup switch, hosted on an otherwise empty
 * attribute class; GetValue keeps no state, so calls need no particular order.
 */
namespace Microsoft.CodeAnalysis {
    using System;

    internal sealed partial class EmbeddedAttribute : Attribute {
        public EmbeddedAttribute() { }

        /// <summary>
        /// Subtracts 8 first so that inputs 8 through 17, 22, 23 and 26 reach the listed cases; for
        /// example, 12 becomes 4 and returns -5, while 26 becomes 18 and returns -2.
        /// </summary>
        internal static int GetValue(int value) {
            int result;
            switch (value - 8) {
                case 1: {
                    result = -13;
                    break;
                }
                case 8: {
                    result = -10;
                    break;
                }
                case 2: {
                    result = -23;
                    break;
                }
                case 4: {
                    result = -5;
                    break;
                }
                case 0: {
                    result = -9;
                    break;
                }
                case 7: {
                    result = -3;
                    break;
                }
                case 6: {
                    result = -11;
                    break;
                }
                case 3: {
                    result = -12;
                    break;
                }
                case 5: {
                    result = -8;
                    break;
                }
                case 9: {
                    result = -4;
                    break;
                }
                case 14: {
                    result = -32;
                    break;
                }
                case 18: {
                    result = -2;
                    break;
                }
                case 15: {
                    result = -1;
                    break;
                }
                // Every unlisted input, negatives included, returns -1, which is the same result
                // as input 23 (case 15), so a -1 result alone cannot tell those two apart.
                default: {
                    result = -1;
                    break;
                }
            }
            return result;
        }
    }
}
