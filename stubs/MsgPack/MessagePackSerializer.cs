// Stand-in for MsgPack.Cli's MsgPack.Serialization.MessagePackSerializer (MsgPack.Cli is not served); the bytes are real
// msgpack, written and read by the served MessagePack package.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using MessagePack;

namespace MsgPack.Serialization
{
    public static class MessagePackSerializer
    {
        public static MessagePackSerializer<T> Get<T>()
        {
            // Only MessagePackObject is accepted, whereas MsgPack.Cli builds a serializer for any
            // serializable type.
            if (typeof(T) != typeof(MessagePackObject))
            {
                throw new NotSupportedException("Only MessagePackObject is serialized here, not " + typeof(T).Name + ".");
            }
            return new MessagePackSerializer<T>();
        }
    }

    public class MessagePackSerializer<T>
    {
        public void Pack(Stream stream, T objectTree)
        {
            ArrayBufferWriter<byte> buffer = new ArrayBufferWriter<byte>();
            MessagePackWriter writer = new MessagePackWriter(buffer);
            Write(ref writer, (MessagePackObject)(object)objectTree);
            writer.Flush();
            stream.Write(buffer.WrittenSpan);
        }

        // Reads one msgpack object from the stream's current position.
        public T Unpack(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            long start = stream.CanSeek ? stream.Position : 0;
            stream.CopyTo(copy);
            MessagePackReader reader = new MessagePackReader(new ReadOnlyMemory<byte>(copy.GetBuffer(), 0, (int)copy.Length));
            if (reader.End)
            {
                throw new EndOfStreamException("No msgpack object in the stream.");
            }
            MessagePackObject result = Read(ref reader);
            if (stream.CanSeek)
            {
                stream.Position = start + reader.Consumed;
            }
            return (T)(object)result;
        }

        private static void Write(ref MessagePackWriter writer, MessagePackObject value)
        {
            object v = value.UnderlyingValue;
            if (v == null)
            {
                writer.WriteNil();
            }
            else if (v is bool)
            {
                writer.Write((bool)v);
            }
            else if (v is long)
            {
                writer.Write((long)v);
            }
            else if (v is ulong)
            {
                writer.Write((ulong)v);
            }
            else if (v is double)
            {
                writer.Write((double)v);
            }
            else if (v is string)
            {
                writer.Write((string)v);
            }
            else if (v is byte[])
            {
                writer.Write((byte[])v);
            }
            else if (v is MessagePackObjectDictionary)
            {
                MessagePackObjectDictionary map = (MessagePackObjectDictionary)v;
                writer.WriteMapHeader(map.Count);
                foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in map)
                {
                    Write(ref writer, pair.Key);
                    Write(ref writer, pair.Value);
                }
            }
            else
            {
                IList<MessagePackObject> list = (IList<MessagePackObject>)v;
                writer.WriteArrayHeader(list.Count);
                foreach (MessagePackObject item in list)
                {
                    Write(ref writer, item);
                }
            }
        }

        private static MessagePackObject Read(ref MessagePackReader reader)
        {
            switch (reader.NextMessagePackType)
            {
                case MessagePackType.Nil:
                    reader.ReadNil();
                    return MessagePackObject.Nil;
                case MessagePackType.Boolean:
                    return new MessagePackObject(reader.ReadBoolean());
                case MessagePackType.Integer:
                    return reader.NextCode == MessagePackCode.UInt64 ? new MessagePackObject(reader.ReadUInt64()) : new MessagePackObject(reader.ReadInt64());
                case MessagePackType.Float:
                    // A 32-bit float is widened to double here, whereas MsgPack.Cli keeps it as a
                    // Single.
                    return new MessagePackObject(reader.ReadDouble());
                case MessagePackType.String:
                    return new MessagePackObject(reader.ReadString());
                case MessagePackType.Binary:
                    return new MessagePackObject(reader.ReadBytes().Value.ToArray());
                case MessagePackType.Array:
                    {
                        int count = reader.ReadArrayHeader();
                        List<MessagePackObject> list = new List<MessagePackObject>(count);
                        for (int i = 0; i < count; i++)
                        {
                            list.Add(Read(ref reader));
                        }
                        return new MessagePackObject(list);
                    }
                case MessagePackType.Map:
                    {
                        int count = reader.ReadMapHeader();
                        MessagePackObjectDictionary map = new MessagePackObjectDictionary(count);
                        for (int i = 0; i < count; i++)
                        {
                            MessagePackObject key = Read(ref reader);
                            map[key] = Read(ref reader);
                        }
                        return new MessagePackObject(map);
                    }
                default:
                    // Extension types land here and throw, whereas MsgPack.Cli reads them as
                    // MessagePackExtendedTypeObject.
                    throw new InvalidDataException("Unsupported msgpack type " + reader.NextMessagePackType + ".");
            }
        }
    }
}
