/*
 * Converts between .NET values and raw little-endian byte arrays, and between strings and bytes
 * through the code page 437 encoding held in cp437. ToBytes writes the low byte first, and
 * Int32FromBytes and Int64FromBytes read bytes back in that same order, so an int that goes
 * through ToBytes and then Int32FromBytes comes back unchanged.
 */
using System;
using System.Text;

namespace DwarfManager
{
    public static class BytesHelper
    {
        /// <summary>
        /// Shared by ToBytes(string) and StringFromBytes, so both directions use the same
        /// one-byte-per-character encoding.
        /// </summary>
        public static Encoding cp437 = Encoding.GetEncoding("IBM437");

        /// <summary>
        /// Little-endian: 0x01020304 becomes {0x04, 0x03, 0x02, 0x01}.
        /// </summary>
        public static byte[] ToBytes(int value)
        {
            return new byte[] 
            { 
                (byte)value,
                (byte)(value >> 8),
                (byte)(value >> 16),
                (byte)(value >> 24)
            };
        }

        /// <summary>
        /// Packs element i as four little-endian bytes starting at offset i*4; an empty array gives
        /// an empty result.
        /// </summary>
        public static byte[] ToBytes(int[] value)
        {
            byte[] result = new byte[value.Length * 4];
            for (int i = 0; i < value.Length; i++)
            {
                int j = i * 4;
                result[j] = (byte)value[i];
                result[j + 1] = (byte)(value[i] >> 8);
                result[j + 2] = (byte)(value[i] >> 16);
                result[j + 3] = (byte)(value[i] >> 24);
            }
            return result;
        }

        public static byte[] ToBytes(string value)
        {
            return cp437.GetBytes(value);
        }

        /// <summary>
        /// The result keeps b1's entries, nulls included, followed by b2's bytes as non-null
        /// values.
        /// </summary>
        public static byte?[] Concat(byte?[] b1, byte[] b2)
        {
            byte?[] buffer = new byte?[b1.Length + b2.Length];
            Array.Copy(b1, buffer, b1.Length);
            for (int i = 0; i < b2.Length; i++)
            {
                buffer[b1.Length + i] = b2[i];
            }
            return buffer;
        }
        public static byte[] Concat(byte[] b1, byte[] b2)
        {
            byte[] buffer = new byte[b1.Length + b2.Length];
            Array.Copy(b1, buffer, b1.Length);
            Array.Copy(b2, 0, buffer, b1.Length, b2.Length);
            return buffer;
        }

        /// <summary>
        /// Reads only the first four bytes; byte 3 supplies the sign bit, so four 0xFF bytes give
        /// -1.
        /// </summary>
        public static Int32 Int32FromBytes(byte[] buff)
        {
            return (buff[3] << 24) + (buff[2] << 16) + (buff[1] << 8) + (buff[0] << 0);
        }

        public static Int64 Int64FromBytes(byte[] buff)
        {
            return ((Int64)buff[7] << 56) + ((Int64)buff[6] << 48) + ((Int64)buff[5] << 40) + ((Int64)buff[4] << 32) + ((Int64)buff[3] << 24) + (buff[2] << 16) + (buff[1] << 8) + (buff[0] << 0);
        }

        public static string StringFromBytes(byte[] value)
        {
            return cp437.GetString(value);
        }

    }
}
