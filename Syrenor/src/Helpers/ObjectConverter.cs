/*
 * Converts values to and from a tagged byte form, where the first byte is an ObjectType tag and
 * the remaining bytes are that type's payload. ObjectToBytes tests the runtime type in a fixed
 * order. It writes primitives, primitive arrays, times and IP addresses itself, and hands anything
 * else to an IFormatter. BytesToObject strips the tag and switches on it to rebuild the value.
 * DocListToBytes and BytesToDocList build on that pair to pack a list of IndexDocInfo as
 * length-prefixed records. ParseValue turns text into a typed value, and the BitArray pair goes
 * through a shared static BinaryFormatter with no tag.
 */
namespace Syrenor.Helpers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;
    using Syrenor.Index;

    /// <summary>
    /// Stateless helpers whose only shared state is the static formatter declared at the bottom,
    /// which only the BitArray methods use.
    /// </summary>
    internal static class ObjectConverter
    {
        /// <summary>
        /// Creates a new BinaryFormatter on every call and uses it only when the value falls
        /// through to the Object case.
        /// </summary>
        public static byte[] ObjectToBytes(object value)
        {
            return ObjectConverter.ObjectToBytes(value, new BinaryFormatter());
        }

        /// <summary>
        /// Every result starts with exactly one tag byte, and the payload carries no length of its
        /// own. The reader infers the payload size from the array length, so a record placed inside
        /// a larger buffer needs an outer length prefix, as DocListToBytes adds. Null is tested
        /// first because every `is` test below is false for null.
        /// </summary>
        public static byte[] ObjectToBytes(object value, IFormatter formatter)
        {
            // 序列化，序列化是将对象的状态存储到特定的存储介质中，以便可以在以后重新创建原始对象的副本。
            // 序列化对象时，该对象及其相关的所有对象的状态都将进行序列化，从而生成对象图形的精确副本。
            // 序列化的对象还包括足够多的信息，以便在反序列化的过程中实例化相应类型的对象，并还原其状态。
            using (MemoryStream stream = new MemoryStream())
            {
                // A null value produces a one-byte result holding only the tag.
                if (value == null)
                {
                    // Null
                    stream.WriteByte((byte)ObjectType.Null);
                }
                else if (value is string)
                {
                    // String (ObjectType + String(utf8))
                    stream.WriteByte((byte)ObjectType.String);
                    // An empty string yields just the tag byte, and BytesToObject decodes the
                    // empty payload back to an empty string.
                    byte[] buff = Encoding.UTF8.GetBytes((string)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is byte[])
                {
                    // Bytes (ObjectType + Bytes)
                    stream.WriteByte((byte)ObjectType.Bytes);
                    // Raw bytes are appended with no count, so the reader's payload is everything
                    // after the tag.
                    byte[] buff = (byte[])value;
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is byte)
                {
                    // Byte (ObjectType + Byte)
                    stream.WriteByte((byte)ObjectType.SByte);
                    // The single byte is stored under the SByte tag, which BytesToObject reads
                    // back as a byte from the first payload byte.
                    stream.WriteByte((byte)value);
                }
                else if (value is short)
                {
                    // Int16 (ObjectType + Int16)
                    stream.WriteByte((byte)ObjectType.Int16);
                    // BitConverter writes in the machine's byte order
                    // (BitConverter.IsLittleEndian), so the bytes round-trip only between machines
                    // of the same order. For example, 258 on a little-endian machine becomes 02
                    // 01.
                    byte[] buff = BitConverter.GetBytes((Int16)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is ushort)
                {
                    // UInt16 (ObjectType + UInt16)
                    stream.WriteByte((byte)ObjectType.UInt16);
                    byte[] buff = BitConverter.GetBytes((UInt16)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is int)
                {
                    // Int32 (ObjectType + Int32)
                    stream.WriteByte((byte)ObjectType.Int32);
                    byte[] buff = BitConverter.GetBytes((Int32)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is uint)
                {
                    // UInt32 (ObjectType + UInt32)
                    stream.WriteByte((byte)ObjectType.UInt32);
                    byte[] buff = BitConverter.GetBytes((UInt32)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is long)
                {
                    // Int64 (ObjectType + Int64)
                    stream.WriteByte((byte)ObjectType.Int64);
                    byte[] buff = BitConverter.GetBytes((Int64)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is ulong)
                {
                    // UInt64 (ObjectType + UInt64)
                    stream.WriteByte((byte)ObjectType.UInt64);
                    byte[] buff = BitConverter.GetBytes((UInt64)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is float)
                {
                    // Single (ObjectType + Single)
                    stream.WriteByte((byte)ObjectType.Single);
                    byte[] buff = BitConverter.GetBytes((Single)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is double)
                {
                    // Double (ObjectType + Double)
                    stream.WriteByte((byte)ObjectType.Double);
                    byte[] buff = BitConverter.GetBytes((Double)value);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is char)
                {
                    // Char (ObjectType + Char(utf8))
                    stream.WriteByte((byte)ObjectType.Char);
                    // A char encodes to one to three UTF-8 bytes, for example 'A' to one byte and
                    // 'é' to two. The reader decodes the whole payload and keeps the first char.
                    byte[] buff = Encoding.UTF8.GetBytes(new char[] { (char)value });
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is DateTime)
                {
                    // DateTime (ObjectType + DateTime)
                    stream.WriteByte((byte)ObjectType.DateTime);
                    DateTime time = (DateTime)value;
                    // ToBinary keeps the Kind; for an unspecified Kind it is the plain ticks.
                    byte[] buff = BitConverter.GetBytes(time.ToBinary());
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is TimeSpan)
                {
                    // TimeSpan (ObjectType + TimeSpan)
                    stream.WriteByte((byte)ObjectType.TimeSpan);
                    TimeSpan span = (TimeSpan)value;
                    // Only the tick count is kept, in 100-nanosecond units, so one second is
                    // stored as 10,000,000 in 8 bytes.
                    byte[] buff = BitConverter.GetBytes(span.Ticks);
                    stream.Write(buff, 0, buff.Length);
                }
                else if (value is short[])
                {
                    // Int16[] (ObjectType + Int16[])
                    stream.WriteByte((byte)ObjectType.Int16Array);
                    // Arrays store no element count, and the reader derives it as payload length
                    // divided by element size. For example, new int[] { 1, 2, 3 } becomes 1 + 3 ×
                    // 4 = 13 bytes, and an empty array becomes just the tag.
                    short[] buffer = value as short[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        short v = buffer[i];
                        // The written length is fixed at the element size because GetBytes for a
                        // short always returns 2 bytes.
                        stream.Write(BitConverter.GetBytes(v), 0, 2);
                    }
                }
                else if (value is ushort[])
                {
                    // UInt16[] (ObjectType + UInt16[])
                    stream.WriteByte((byte)ObjectType.UInt16Array);
                    ushort[] buffer = value as ushort[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        ushort v = buffer[i];
                        stream.Write(BitConverter.GetBytes(v), 0, 2);
                    }
                }
                else if (value is int[])
                {
                    // Int32[] (ObjectType + Int32[])
                    stream.WriteByte((byte)ObjectType.Int32Array);
                    int[] buffer = value as int[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        int v = buffer[i];
                        stream.Write(BitConverter.GetBytes(v), 0, 4);
                    }
                }
                else if (value is uint[])
                {
                    // UInt32[] (ObjectType + UInt32[])
                    stream.WriteByte((byte)ObjectType.UInt32Array);
                    uint[] buffer = value as uint[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        uint v = buffer[i];
                        stream.Write(BitConverter.GetBytes(v), 0, 4);
                    }
                }
                else if (value is long[])
                {
                    // Int64[] (ObjectType + Int64[])
                    stream.WriteByte((byte)ObjectType.Int64Array);
                    long[] buffer = value as long[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        long v = buffer[i];
                        stream.Write(BitConverter.GetBytes(v), 0, 8);
                    }
                }
                else if (value is ulong[])
                {
                    // UInt64[] (ObjectType + UInt64[])
                    stream.WriteByte((byte)ObjectType.UInt64Array);
                    ulong[] buffer = value as ulong[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        ulong v = buffer[i];
                        stream.Write(BitConverter.GetBytes(v), 0, 8);
                    }
                }
                else if (value is float[])
                {
                    // Single[] (ObjectType + Single[])
                    stream.WriteByte((byte)ObjectType.SingleArray);
                    float[] buffer = value as float[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        float v = buffer[i];
                        stream.Write(BitConverter.GetBytes(v), 0, 4);
                    }
                }
                else if (value is double[])
                {
                    // Double[] (ObjectType + Double[])
                    stream.WriteByte((byte)ObjectType.DoubleArray);
                    double[] buffer = value as double[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        double v = buffer[i];
                        stream.Write(BitConverter.GetBytes(v), 0, 8);
                    }
                }
                else if (value is TimeSpan[])
                {
                    // TimeSpan[] (ObjectType + TimeSpan)
                    stream.WriteByte((byte)ObjectType.TimeSpanArray);
                    // Each TimeSpan is reduced to its 8-byte tick count, the same encoding as the
                    // single TimeSpan case.
                    TimeSpan[] buffer = value as TimeSpan[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        TimeSpan span = buffer[i];
                        stream.Write(BitConverter.GetBytes(span.Ticks), 0, 8);
                    }
                }
                else if (value is IPAddress)
                {
                    // IPAddress (ObjectType + IP[])
                    stream.WriteByte((byte)ObjectType.IPAddress);
                    IPAddress ip = (IPAddress)value;
                    // GetAddressBytes returns 4 bytes for IPv4 and 16 for IPv6. A single address
                    // fills the whole payload, so no length is written.
                    byte[] buffer = ip.GetAddressBytes();
                    stream.Write(buffer, 0, buffer.Length);
                }
                else if (value is IPAddress[])
                {
                    // IPAddress[] (ObjectType + Length + IP[][])
                    stream.WriteByte((byte)ObjectType.IPAddressArray);
                    IPAddress[] buffer = value as IPAddress[];
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        IPAddress ip = buffer[i];
                        byte[] ip_buffer = ip.GetAddressBytes();
                        // Each address gets its own 4-byte length so IPv4 and IPv6 entries can be
                        // mixed. For example, one IPv4 and one IPv6 address give 1 + (4 + 4) + (4
                        // + 16) = 29 bytes.
                        stream.Write(BitConverter.GetBytes(ip_buffer.Length), 0, 4);
                        stream.Write(ip_buffer, 0, ip_buffer.Length);
                    }
                }
                else
                {
                    // Every type not matched above, such as bool, decimal or string[], goes to the
                    // formatter after the Object tag. Any exception the formatter raises
                    // propagates to the caller.
                    stream.WriteByte((byte)ObjectType.Object);
                    using (MemoryStream tmp = new MemoryStream())
                    {
                        // Serializing into a separate stream keeps the formatter's output intact,
                        // and it is then appended right after the tag byte.
                        formatter.Serialize(tmp, value);
                        byte[] data = tmp.ToArray();
                        stream.Write(data, 0, data.Length);
                    }
                }
                // ToArray returns only the written bytes, not the stream's spare capacity.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Uses a new BinaryFormatter per call, matching the one-argument ObjectToBytes.
        /// </summary>
        public static object BytesToObject(byte[] data)
        {
            return ObjectConverter.BytesToObject(data, new BinaryFormatter());
        }

        /// <summary>
        /// Expects the layout ObjectToBytes produces, and an empty array throws at the read of the
        /// tag. The payload is copied out first so every case below reads from offset 0.
        /// </summary>
        public static object BytesToObject(byte[] data, IFormatter formatter)
        {
            byte type = data[0];
            byte[] buff = new Byte[data.Length - 1];
            // For a 13-byte input the payload buffer is 12 bytes long.
            Array.Copy(data, 1, buff, 0, buff.Length);
            object result = null;
            switch ((ObjectType)type)
            {
                case ObjectType.Null:
                    result = null;
                    break;
                case ObjectType.Bytes:
                    // Returns the copied payload, so later changes to data do not affect the
                    // result.
                    result = buff;
                    break;
                case ObjectType.SByte:
                    result = buff[0];
                    break;
                case ObjectType.Char:
                    // Decodes all payload bytes and keeps only the first char, matching a
                    // single-char write.
                    result = Encoding.UTF8.GetChars(buff)[0];
                    break;
                case ObjectType.String:
                    result = Encoding.UTF8.GetString(buff);
                    break;
                case ObjectType.Int16:
                    // Fixed-size cases read from offset 0 and ignore any trailing bytes. A payload
                    // shorter than the type makes BitConverter throw.
                    result = BitConverter.ToInt16(buff, 0);
                    break;
                case ObjectType.UInt16:
                    result = BitConverter.ToUInt16(buff, 0);
                    break;
                case ObjectType.Int32:
                    result = BitConverter.ToInt32(buff, 0);
                    break;
                case ObjectType.UInt32:
                    result = BitConverter.ToUInt32(buff, 0);
                    break;
                case ObjectType.Int64:
                    result = BitConverter.ToInt64(buff, 0);
                    break;
                case ObjectType.UInt64:
                    result = BitConverter.ToUInt64(buff, 0);
                    break;
                case ObjectType.Single:
                    result = BitConverter.ToSingle(buff, 0);
                    break;
                case ObjectType.Double:
                    result = BitConverter.ToDouble(buff, 0);
                    break;
                case ObjectType.DateTime:
                    // FromBinary reverses ToBinary, restoring both the ticks and the Kind.
                    result = DateTime.FromBinary(BitConverter.ToInt64(buff, 0));
                    break;
                case ObjectType.TimeSpan:
                    result = new TimeSpan(BitConverter.ToInt64(buff, 0));
                    break;
                case ObjectType.Int16Array:
                    // Integer division drops a partial element. For example, a 10-byte payload
                    // yields 5 shorts, or 2 ints with the last 2 bytes ignored.
                    short[] s16arr = new short[buff.Length / 2];
                    for (int i = 0; i < s16arr.Length; i++)
                    {
                        s16arr[i] = BitConverter.ToInt16(buff, i * 2);
                    }
                    result = s16arr;
                    break;
                case ObjectType.UInt16Array:
                    ushort[] u16arr = new ushort[buff.Length / 2];
                    for (int i = 0; i < u16arr.Length; i++)
                    {
                        u16arr[i] = BitConverter.ToUInt16(buff, i * 2);
                    }
                    result = u16arr;
                    break;
                case ObjectType.Int32Array:
                    int[] s32arr = new int[buff.Length / 4];
                    for (int i = 0; i < s32arr.Length; i++)
                    {
                        s32arr[i] = BitConverter.ToInt32(buff, i * 4);
                    }
                    result = s32arr;
                    break;
                case ObjectType.UInt32Array:
                    uint[] u32arr = new uint[buff.Length / 4];
                    for (int i = 0; i < u32arr.Length; i++)
                    {
                        u32arr[i] = BitConverter.ToUInt32(buff, i * 4);
                    }
                    result = u32arr;
                    break;
                case ObjectType.Int64Array:
                    long[] s64arr = new long[buff.Length / 8];
                    for (int i = 0; i < s64arr.Length; i++)
                    {
                        s64arr[i] = BitConverter.ToInt64(buff, i * 8);
                    }
                    result = s64arr;
                    break;
                case ObjectType.UInt64Array:
                    ulong[] u64arr = new ulong[buff.Length / 8];
                    for (int i = 0; i < u64arr.Length; i++)
                    {
                        u64arr[i] = BitConverter.ToUInt64(buff, i * 8);
                    }
                    result = u64arr;
                    break;
                case ObjectType.SingleArray:
                    float[] sarr = new float[buff.Length / 4];
                    for (int i = 0; i < sarr.Length; i++)
                    {
                        sarr[i] = (float)BitConverter.ToSingle(buff, i * 4);
                    }
                    result = sarr;
                    break;
                case ObjectType.DoubleArray:
                    double[] darr = new double[buff.Length / 8];
                    for (int i = 0; i < darr.Length; i++)
                    {
                        darr[i] = BitConverter.ToDouble(buff, i * 8);
                    }
                    result = darr;
                    break;
                case ObjectType.TimeSpanArray:
                    TimeSpan[] spanarr = new TimeSpan[buff.Length / 8];
                    for (int i = 0; i < spanarr.Length; i++)
                    {
                        spanarr[i] = new TimeSpan(BitConverter.ToInt64(buff, i * 8));
                    }
                    result = spanarr;
                    break;
                case ObjectType.IPAddress:
                    // The IPAddress constructor treats a 4-byte payload as IPv4 and a 16-byte
                    // payload as IPv6.
                    result = new IPAddress(buff);
                    break;
                case ObjectType.IPAddressArray:
                    List<IPAddress> iparr = new List<IPAddress>();
                    // The index moves past the 4-byte length and then past the address. For
                    // example, a 4-byte IPv4 record moves i from 0 to 8, and the loop ends when i
                    // reaches the payload length.
                    for (int i = 0; i < buff.Length;)
                    {
                        int len = BitConverter.ToInt32(buff, i); i += 4;
                        byte[] tmp = new byte[len];
                        Array.Copy(buff, i, tmp, 0, tmp.Length); i += len;
                        iparr.Add(new IPAddress(tmp));
                    }
                    result = iparr.ToArray();
                    break;
                case ObjectType.Object:
                    using (MemoryStream ms = new MemoryStream(buff))
                    {
                        // The formatter reads its object graph straight from the payload that
                        // followed the Object tag.
                        result = formatter.Deserialize(ms);
                    }
                    break;
                default:
                    // Unknown tags return null, the same result as the Null tag, so callers cannot
                    // tell the two apart.
                    result = null;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reads back the records DocListToBytes writes, each a 4-byte length followed by that many
        /// bytes of tagged ObjectToBytes output, until the stream is exhausted. Each record is
        /// decoded with BytesToObject using the given formatter. The `as` cast gives null when a
        /// record decodes to another type, and that null is still added to the list.
        /// </summary>
        public static List<IndexDocInfo> BytesToDocList(byte[] data, IFormatter formatter)
        {
            List<IndexDocInfo> docList = new List<IndexDocInfo>();
            using (MemoryStream ms = new MemoryStream(data))
            {
                while (true)
                {
                    // A new 4-byte buffer is created per record so each length is read fresh.
                    byte[] lenBuffer = new byte[4];
                    // Read returns 0 only at the end of the stream, which is the loop's only exit.
                    // An empty input therefore returns an empty list.
                    if (ms.Read(lenBuffer, 0, 4) > 0)
                    {
                        // The length is read with the machine's byte order, matching
                        // BitConverter.GetBytes in DocListToBytes.
                        int count = BitConverter.ToInt32(lenBuffer, 0);
                        byte[] buffer = new byte[count];
                        ms.Read(buffer, 0, buffer.Length);
                        // The record carries its own tag byte, so BytesToObject decides the type
                        // from the record alone.
                        IndexDocInfo doc = BytesToObject(buffer, formatter) as IndexDocInfo;
                        docList.Add(doc);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return docList;
        }

        /// <summary>
        /// Writes each document as its byte length followed by its ObjectToBytes output, the exact
        /// layout BytesToDocList reads. An empty list gives an empty array. A document that
        /// serializes to 50 bytes adds 54.
        /// </summary>
        public static byte[] DocListToBytes(List<IndexDocInfo> docList, IFormatter formatter)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                foreach (IndexDocInfo doc in docList)
                {
                    byte[] objBytes = ObjectToBytes(doc, formatter);
                    // The prefix is the length of the whole tagged record, tag byte included, so
                    // the reader can hand it straight to BytesToObject.
                    ms.Write(BitConverter.GetBytes(objBytes.Length), 0, 4);
                    ms.Write(objBytes, 0, objBytes.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Strings are returned unchanged and Uri is built through its constructor. Any other type
        /// goes through its public static Parse(string) found by reflection, so typeof(int) with
        /// "42" returns a boxed 42.
        /// </summary>
        public static object ParseValue(Type type, string value)
        {
            if (type == typeof(string))
            {
                return value;
            }
            else if (type == typeof(Uri))
            {
                return new Uri(value);
            }
            else
            {
                // The null target works because Parse is static. A type with no such method makes
                // GetMethod return null, so Invoke throws. An exception thrown inside Parse
                // reaches the caller wrapped in TargetInvocationException.
                return type.GetMethod("Parse", new Type[] { typeof(string) }).Invoke(null, new object[] { value });
            }
        }

        /// <summary>
        /// Serializes the BitArray with the shared static formatter and writes no ObjectType tag.
        /// The output is therefore read only by BufferToBitArray, not by BytesToObject.
        /// </summary>
        public static byte[] BitArrayToBuffer(BitArray array)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The same static formatter instance is used on every call rather than a new one
                // each time.
                formatter.Serialize(ms, array);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Inverse of BitArrayToBuffer over the same shared formatter. The cast throws
        /// InvalidCastException if the buffer holds some other serialized type.
        /// </summary>
        public static BitArray BufferToBitArray(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                return (BitArray)formatter.Deserialize(ms);
            }
        }

        /// <summary>
        /// Created by the static initializer before the class is first used and shared by both
        /// BitArray methods. The other methods create their own formatter or take one from the
        /// caller.
        /// </summary>
        static BinaryFormatter formatter = new BinaryFormatter();
    }
}
