/*
 * Converts between unsigned integers and bytes in a chosen byte order. Reads build a value one
 * byte at a time in ToUInteger. Writes take BitConverter's machine-order bytes and reverse them
 * when that order differs from the one given to the builder. TryParseToEnum turns a read ushort
 * into an enum value only when the enum defines it.
 */
using System;
using System.Collections.Generic;

namespace Garlatix
{
    public static class ByteArrayExtensions
    {
        public static ushort ToUInt16(this byte[] data, int offset, bool bigEndian)
        {
            return (ushort)ToUInteger(data, offset, 2, bigEndian);
        }

        public static uint ToUInt32(this byte[] data, int offset, bool bigEndian)
        {
            return (uint)ToUInteger(data, offset, 4, bigEndian);
        }

        private static ulong ToUInteger(byte[] data, int offset, int size, bool bigEndian)
        {
            ulong value = 0;
            for (var i = 0; i < size; i++)
            {
                // For example, bytes {0x12, 0x34} at the offset give 0x1234 big-endian, where
                // index 0 is read first, and 0x3412 little-endian. Reading past the end of data
                // throws IndexOutOfRangeException.
                value = (value << 8) | data[offset + (bigEndian ? i : size - 1 - i)];
            }
            return value;
        }

        /// <summary>
        /// length bytes from offset.
        /// </summary>
        public static byte[] SubArray(this byte[] data, int length, int offset)
        {
            var result = new byte[length];
            Array.Copy(data, offset, result, 0, length);
            return result;
        }

        /// <summary>
        /// True only when T defines the value.
        /// </summary>
        public static bool TryParseToEnum<T>(this ushort value, out T result) where T : struct, Enum
        {
            var converted = Enum.ToObject(typeof(T), value);
            var defined = Enum.IsDefined(typeof(T), converted);
            result = defined ? (T)converted : default(T);
            return defined;
        }
    }

    /// <summary>
    /// Builds a byte array from values written one after another in the byte order given.
    /// </summary>
    public class ByteArrayBuilder
    {
        private readonly List<byte> _bytes = new List<byte>();
        private readonly bool _bigEndian;

        public ByteArrayBuilder(bool bigEndian)
        {
            _bigEndian = bigEndian;
        }

        /// <summary>
        /// Each read makes a new array, so SetValue calls made afterwards do not change an array
        /// already taken.
        /// </summary>
        public byte[] Bytes { get { return _bytes.ToArray(); } }

        public ByteArrayBuilder SetValue(byte value)
        {
            _bytes.Add(value);
            return this;
        }

        public ByteArrayBuilder SetValue(ushort value)
        {
            var bytes = BitConverter.GetBytes(value);
            // On a little-endian machine, 0x1234 comes out as {0x34, 0x12}; for a big-endian
            // builder it is reversed to {0x12, 0x34}.
            if (BitConverter.IsLittleEndian == _bigEndian)
            {
                Array.Reverse(bytes);
            }
            return SetValue(bytes);
        }

        public ByteArrayBuilder SetValue(byte[] value)
        {
            _bytes.AddRange(value);
            return this;
        }
    }
}
