using System.Text;
using System.Runtime.InteropServices;
using Encoding = System.Text.Encoding;
 
namespace Text
{
    /// <summary>
    /// Layout and charset settings have no effect on the static members; the class is only used
    /// through its static methods.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
        /// <summary>
        /// Holds the encoded bytes until the static constructor rewrites them in place; from then
        /// on the array holds plain UTF-8 text. Every entry is a slice of it given by a byte offset
        /// and a byte length.
        /// </summary>
        internal static byte[] EncodedBytes;

        /// <summary>
        /// One slot per LoadStringNN method, indexed by the NN in its name. A null slot means the
        /// entry has not been decoded yet, so the size must match the number of methods.
        /// </summary>
        internal static string[] CachedStrings;

        /// <summary>
        /// The runtime runs this once, before any static member is used, so the loaders always see
        /// decoded bytes.
        /// </summary>
        static StringTable()
        {
            StringTable.CachedStrings = new string[31];
            StringTable.EncodedBytes = new byte[]
            {
                203, 157, 152, 152, 157, 157, 152, 157, 154, 199, 193, 146, 199, 194, 199, 149, 148, 136, 242, 237, 252,
                146, 136, 219, 135, 138, 157, 136, 129, 129, 130, 214, 238, 179, 176, 232, 239, 238, 181, 188, 231,
                187, 185, 179, 178, 182, 181, 197, 202, 243, 249, 244, 200, 234, 212, 242, 252, 244, 220, 248, 248,
                255, 165, 166, 171, 222, 191, 218, 219, 219, 191, 171, 218, 212, 212, 182, 163, 181, 215, 208, 206, 186,
                203, 205, 207, 184, 207, 185, 192, 199, 193, 182, 197, 253, 177, 155, 190, 174, 186, 233, 162, 174, 181,
                168, 176, 227, 175, 177, 178, 174, 171, 171, 250, 189, 183, 171, 254, 176, 186, 187, 161, 182, 164, 241,
                185, 181, 190, 176, 73, 95, 91, 106, 91, 93, 94, 72, 76, 87, 115, 78, 83, 85, 71, 64, 105, 116, 126, 109,
                105, 126, 110, 120, 110, 121, 100, 115, 22, 96, 91, 71, 102, 111, 84, 70, 104, 105, 127, 104, 118, 74,
                110, 89, 116, 98, 98, 93, 85, 93, 94, 74, 91, 75, 80, 92, 75, 86, 66, 80, 85, 86, 80, 67, 47, 57, 60, 1,
                11, 79, 5, 3, 17, 23, 1, 13, 10, 2, 0, 69, 12, 30, 10, 10, 23, 16, 18, 93, 29, 21, 80, 59, 34, 53, 84,
                58, 44, 45, 59, 44, 58, 6, 34, 21, 48, 38, 38, 97, 53, 50, 52, 53, 53, 41, 44, 42, 126, 42, 44, 125, 38,
                60, 112, 19, 36, 62, 55, 38, 233, 234, 236, 137, 248, 157, 153, 141, 205, 205, 204, 216, 136, 173, 231,
                202, 212, 207, 217, 218, 202, 159, 201, 206, 146, 210, 196, 145, 223, 217, 210, 218, 202, 225, 252, 235,
                249, 224, 254, 225, 230, 173, 227, 238, 235, 167, 226, 234, 232, 187, 245, 246, 236, 250, 188, 252, 225,
                224, 249, 226, 226, 246, 250, 246, 143, 197, 162, 189, 172, 207, 163, 139, 132, 144, 133, 149, 175, 137,
                188, 151, 159, 157, 242, 182, 152, 153, 143, 152, 134, 186, 158, 169, 132, 146, 146, 213, 163, 184, 232,
                165, 167, 172, 169, 163, 177, 166, 164, 239, 204, 136, 162, 163, 169, 190, 172, 144, 176, 135, 174, 184,
                180, 243, 164, 184, 187, 178, 244, 185, 67, 70, 65, 93, 75, 75, 12, 91, 71, 81, 83, 72, 73, 73, 4, 82,
                83, 87, 84, 25, 91, 71, 76, 84, 64, 86, 16, 88, 88, 23, 20, 81, 107, 114, 32, 122, 39, 33, 6, 66, 100,
                101, 115, 100, 114, 78, 106, 93, 104, 126, 126, 57, 124, 102, 60, 87, 70, 81, 48, 70, 121, 101, 120, 113,
                70, 75, 31, 30, 25, 65, 6, 25, 0, 20, 15, 19, 10, 3, 74, 6, 21, 22, 84, 89, 23, 12, 92, 15, 7, 29, 30,
                24, 24, 16, 84, 28, 36, 107, 60, 59, 39, 46, 32, 109, 47, 44, 36, 36, 104, 77, 6, 55, 51, 56, 43, 26, 31,
                27, 124, 43, 55, 33, 35, 56, 57, 57, 110, 117, 138, 134, 136, 230, 200, 201, 223, 200, 214, 234, 206,
                249, 212, 194, 194, 133, 201, 207, 217, 203, 202, 204, 182, 255, 192, 218, 211, 194, 245, 246, 240, 149,
                252, 238, 250, 250, 231, 224, 226, 173, 162, 234, 243, 161, 232, 232, 240, 165, 233, 238, 232, 233, 241,
                237, 232, 248, 246, 179, 242, 232, 182, 227, 252, 240, 202, 161, 188, 171, 206, 160, 138, 139, 145, 134,
                148, 168, 136, 191, 150, 128, 156, 180, 190, 191, 173, 186, 168, 165, 190, 186, 190, 180, 252, 184, 146,
                147, 185, 174, 188, 128, 160, 151, 190, 168, 164, 249, 224, 149, 169, 231, 171, 163, 188, 168, 189, 173,
                254, 178, 179, 175, 183, 243, 190, 180, 165, 163, 177, 177, 10, 68, 74, 67, 75, 76, 88, 94, 2, 83, 69, 83,
                6, 102, 81, 81, 85, 120, 121, 125, 30, 76, 89, 78, 65, 90, 95, 95, 22, 86, 20, 89, 99, 104, 109, 103, 125,
                106, 44, 100, 113, 35, 110, 100, 99, 99, 97, 97, 52, 17, 18, 92, 108, 109, 115, 111, 40, 51, 44, 48, 40,
                55, 81, 103, 24, 4, 26, 73, 6, 14, 28, 29, 7, 13, 19, 91, 70, 71, 24, 69, 112, 113, 58, 0, 50, 30, 5, 24,
                0, 83, 0, 3, 25, 7, 17, 7, 62, 34, 45, 58, 110, 113, 114, 115, 98, 63, 112
            };
            // The XOR is applied in place, so it must run exactly once. A second pass would turn
            // the text back into encoded bytes.
            int num = 0;
            while (num < StringTable.EncodedBytes.Length)
            {
                // The key depends on the position. For a stored byte x at index 5, the result is x
                // ^ 5 ^ 170, so the same text byte is stored differently at different indices.
                // From index 256 on, the cast to byte keeps only the low 8 bits of num ^ 170.
                // Moving a byte to another index changes what it decodes to.
                StringTable.EncodedBytes[num] = (byte)(StringTable.EncodedBytes[num] ^ num ^ 170);
                num++;
            }
        }

        /// <summary>
        /// Offset and length count bytes, not characters. A slice that cuts through a multi-byte
        /// UTF-8 sequence yields replacement characters. Two threads may both decode the same entry
        /// at once; each produces an equal string, and the last write wins.
        /// </summary>
        private static string DecodeAndCache(int index, int offset, int length)
        {
            string result = Encoding.UTF8.GetString(StringTable.EncodedBytes, offset, length);
            StringTable.CachedStrings[index] = result;
            return result;
        }

        /// <summary>
        /// Each entry starts where the previous one ends, for example 0 + 18 = 18 for the next
        /// entry and 18 + 25 = 43 for the one after. Inserting or resizing an entry means shifting
        /// every later offset.
        /// </summary>
        public static string LoadString00()
        {
            return StringTable.CachedStrings[0] ?? StringTable.DecodeAndCache(0, 0, 18);
        }

        public static string LoadString01()
        {
            return StringTable.CachedStrings[1] ?? StringTable.DecodeAndCache(1, 18, 25);
        }

        public static string LoadString02()
        {
            return StringTable.CachedStrings[2] ?? StringTable.DecodeAndCache(2, 43, 19);
        }

        public static string LoadString03()
        {
            return StringTable.CachedStrings[3] ?? StringTable.DecodeAndCache(3, 62, 31);
        }

        public static string LoadString04()
        {
            return StringTable.CachedStrings[4] ?? StringTable.DecodeAndCache(4, 93, 38);
        }

        public static string LoadString05()
        {
            return StringTable.CachedStrings[5] ?? StringTable.DecodeAndCache(5, 131, 7);
        }

        public static string LoadString06()
        {
            return StringTable.CachedStrings[6] ?? StringTable.DecodeAndCache(6, 138, 6);
        }

        public static string LoadString07()
        {
            return StringTable.CachedStrings[7] ?? StringTable.DecodeAndCache(7, 144, 31);
        }

        public static string LoadString08()
        {
            return StringTable.CachedStrings[8] ?? StringTable.DecodeAndCache(8, 175, 12);
        }

        public static string LoadString09()
        {
            return StringTable.CachedStrings[9] ?? StringTable.DecodeAndCache(9, 187, 7);
        }

        public static string LoadString10()
        {
            return StringTable.CachedStrings[10] ?? StringTable.DecodeAndCache(10, 194, 128);
        }

        public static string LoadString11()
        {
            return StringTable.CachedStrings[11] ?? StringTable.DecodeAndCache(11, 322, 16);
        }

        public static string LoadString12()
        {
            return StringTable.CachedStrings[12] ?? StringTable.DecodeAndCache(12, 338, 26);
        }

        public static string LoadString13()
        {
            return StringTable.CachedStrings[13] ?? StringTable.DecodeAndCache(13, 364, 50);
        }

        public static string LoadString14()
        {
            return StringTable.CachedStrings[14] ?? StringTable.DecodeAndCache(14, 414, 8);
        }

        public static string LoadString15()
        {
            return StringTable.CachedStrings[15] ?? StringTable.DecodeAndCache(15, 422, 71);
        }

        public static string LoadString16()
        {
            return StringTable.CachedStrings[16] ?? StringTable.DecodeAndCache(16, 493, 19);
        }

        public static string LoadString17()
        {
            return StringTable.CachedStrings[17] ?? StringTable.DecodeAndCache(17, 512, 22);
        }

        public static string LoadString18()
        {
            return StringTable.CachedStrings[18] ?? StringTable.DecodeAndCache(18, 534, 18);
        }

        public static string LoadString19()
        {
            return StringTable.CachedStrings[19] ?? StringTable.DecodeAndCache(19, 552, 41);
        }

        public static string LoadString20()
        {
            return StringTable.CachedStrings[20] ?? StringTable.DecodeAndCache(20, 593, 6);
        }

        public static string LoadString21()
        {
            return StringTable.CachedStrings[21] ?? StringTable.DecodeAndCache(21, 599, 5);
        }

        /// <summary>
        /// A zero length gives an empty string. It is not null, so it is cached like any other
        /// entry. The next entry starts at the same offset, 604.
        /// </summary>
        public static string LoadString22()
        {
            return StringTable.CachedStrings[22] ?? StringTable.DecodeAndCache(22, 604, 0);
        }

        public static string LoadString23()
        {
            return StringTable.CachedStrings[23] ?? StringTable.DecodeAndCache(23, 604, 86);
        }

        public static string LoadString24()
        {
            return StringTable.CachedStrings[24] ?? StringTable.DecodeAndCache(24, 690, 8);
        }

        public static string LoadString25()
        {
            return StringTable.CachedStrings[25] ?? StringTable.DecodeAndCache(25, 698, 19);
        }

        public static string LoadString26()
        {
            return StringTable.CachedStrings[26] ?? StringTable.DecodeAndCache(26, 717, 3);
        }

        public static string LoadString27()
        {
            return StringTable.CachedStrings[27] ?? StringTable.DecodeAndCache(27, 720, 1);
        }

        public static string LoadString28()
        {
            return StringTable.CachedStrings[28] ?? StringTable.DecodeAndCache(28, 721, 24);
        }

        public static string LoadString29()
        {
            return StringTable.CachedStrings[29] ?? StringTable.DecodeAndCache(29, 745, 1);
        }

        public static string LoadString30()
        {
            // This last slice ends at 746 + 1 = 747, which must not exceed the array length.
            return StringTable.CachedStrings[30] ?? StringTable.DecodeAndCache(30, 746, 1);
        }
    }

}
