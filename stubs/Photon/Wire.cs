// Stands in for Photon's network protocol for this project (shared by the client stand-in and the
// game-server stand-in); not Photon's code.
// A message is an object[] whose first item names it. On the wire: a 4-byte little-endian length,
// then the array as tagged values.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using ExitGames.Client.Photon;

namespace PhotonStandIn
{
    /// <summary>
    /// Pack writes a zero length placeholder, then encodes the message recursively as one tag byte
    /// followed by the value, with object arrays and Hashtables written as a count and then their
    /// items or key-value pairs, and finally overwrites the placeholder with the body size. Read
    /// takes that size, reads exactly that many bytes and decodes them with the same tags. Packing
    /// any other type throws, and an unknown tag decodes as null.
    /// </summary>
    internal static class Wire
    {
        private const byte Null = 0;
        private const byte Bool = 1;
        private const byte Int = 2;
        private const byte Float = 3;
        private const byte Double = 4;
        private const byte String = 5;
        private const byte Bytes = 6;
        private const byte Array = 7;
        private const byte Table = 8;

        public static byte[] Pack(params object[] message)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            writer.Write(0);
            WriteValue(writer, message);
            writer.Flush();
            byte[] data = buffer.ToArray();
            BinaryPrimitives.WriteInt32LittleEndian(data, data.Length - 4);
            return data;
        }

        public static object[] Read(Stream stream)
        {
            byte[] header = new byte[4];
            stream.ReadExactly(header);
            byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            stream.ReadExactly(body);
            return (object[])ReadValue(new BinaryReader(new MemoryStream(body)));
        }

        private static void WriteValue(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write(Null);
            }
            else if (value is bool)
            {
                writer.Write(Bool);
                writer.Write((bool)value);
            }
            else if (value is int)
            {
                writer.Write(Int);
                writer.Write((int)value);
            }
            else if (value is float)
            {
                writer.Write(Float);
                writer.Write((float)value);
            }
            else if (value is double)
            {
                writer.Write(Double);
                writer.Write((double)value);
            }
            else if (value is string)
            {
                writer.Write(String);
                writer.Write((string)value);
            }
            else if (value is byte[])
            {
                byte[] bytes = (byte[])value;
                writer.Write(Bytes);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else if (value is object[])
            {
                object[] items = (object[])value;
                writer.Write(Array);
                writer.Write(items.Length);
                foreach (object item in items)
                {
                    WriteValue(writer, item);
                }
            }
            else if (value is Hashtable)
            {
                Hashtable table = (Hashtable)value;
                writer.Write(Table);
                writer.Write(table.Count);
                foreach (KeyValuePair<object, object> entry in table)
                {
                    WriteValue(writer, entry.Key);
                    WriteValue(writer, entry.Value);
                }
            }
            else
            {
                throw new NotSupportedException("Cannot send a value of type " + value.GetType());
            }
        }

        private static object ReadValue(BinaryReader reader)
        {
            switch (reader.ReadByte())
            {
                case Bool:
                    return reader.ReadBoolean();
                case Int:
                    return reader.ReadInt32();
                case Float:
                    return reader.ReadSingle();
                case Double:
                    return reader.ReadDouble();
                case String:
                    return reader.ReadString();
                case Bytes:
                    return reader.ReadBytes(reader.ReadInt32());
                case Array:
                    object[] items = new object[reader.ReadInt32()];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = ReadValue(reader);
                    }
                    return items;
                case Table:
                    Hashtable table = new Hashtable();
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        object key = ReadValue(reader);
                        table[key] = ReadValue(reader);
                    }
                    return table;
                default:
                    return null;
            }
        }
    }
}
