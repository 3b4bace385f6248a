// Stand-in for MsgPack.Cli's MessagePackObject and MessagePackObjectDictionary (MsgPack.Cli is not served here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MsgPack
{
    // One msgpack value: nil, boolean, integer (long or ulong), float (double), string, binary, array or map.
    public struct MessagePackObject : IEquatable<MessagePackObject>
    {
        /// <summary>
        /// Holds one msgpack value in a single object field: nil is the default struct, int and any
        /// ulong up to long.MaxValue are widened to long, and strings and byte arrays both count as
        /// raw, so AsString and AsBinary convert between them through UTF-8. A conversion that does
        /// not match the held kind throws InvalidOperationException, but AsDictionary, AsList,
        /// AsString and AsBinary give null on nil, and AsInt32 range-checks through decimal.
        /// Equality compares numbers by value across long, ulong and double, raw values by bytes,
        /// lists element by element and maps by key lookup. ToString prints a top-level raw value
        /// bare and quotes it inside containers.
        /// </summary>
        public static readonly MessagePackObject Nil = default(MessagePackObject);

        private readonly object m_value;

        private MessagePackObject(object value, bool raw)
        {
            m_value = value;
        }

        public MessagePackObject(bool value) : this((object)value, true) { }
        public MessagePackObject(int value) : this((object)(long)value, true) { }
        public MessagePackObject(long value) : this((object)value, true) { }
        public MessagePackObject(ulong value) : this(value <= long.MaxValue ? (object)(long)value : value, true) { }
        public MessagePackObject(double value) : this((object)value, true) { }
        public MessagePackObject(string value) : this((object)value, true) { }
        public MessagePackObject(byte[] value) : this((object)value, true) { }
        public MessagePackObject(IList<MessagePackObject> value) : this((object)value, true) { }
        public MessagePackObject(MessagePackObjectDictionary value) : this((object)value, true) { }

        public object UnderlyingValue { get { return m_value; } }
        public bool IsDictionary { get { return m_value is MessagePackObjectDictionary; } }
        public bool IsRaw { get { return m_value is string || m_value is byte[]; } }

        private T Expect<T>(string what) where T : class
        {
            if (m_value == null)
            {
                return null;
            }
            T v = m_value as T;
            if (v == null)
            {
                throw new InvalidOperationException("Do not convert " + TypeName + " MessagePackObject to " + what + ".");
            }
            return v;
        }

        private string TypeName { get { return m_value == null ? "nil" : m_value.GetType().Name; } }

        public MessagePackObjectDictionary AsDictionary() { return Expect<MessagePackObjectDictionary>("MessagePackObjectDictionary"); }
        public IList<MessagePackObject> AsList() { return Expect<IList<MessagePackObject>>("IList<MessagePackObject>"); }
        public byte[] AsBinary() { string s = m_value as string; return s != null ? Encoding.UTF8.GetBytes(s) : Expect<byte[]>("byte[]"); }

        public string AsString()
        {
            byte[] b = m_value as byte[];
            return b != null ? Encoding.UTF8.GetString(b) : Expect<string>("String");
        }

        public bool AsBoolean()
        {
            if (m_value is bool)
            {
                return (bool)m_value;
            }
            throw new InvalidOperationException("Do not convert " + TypeName + " MessagePackObject to Boolean.");
        }

        private decimal AsInteger(string what, decimal min, decimal max)
        {
            decimal v;
            if (m_value is long)
            {
                v = (long)m_value;
            }
            else if (m_value is ulong)
            {
                v = (ulong)m_value;
            }
            else
            {
                throw new InvalidOperationException("Do not convert " + TypeName + " MessagePackObject to " + what + ".");
            }
            if (v < min || v > max)
            {
                throw new InvalidOperationException("Value " + v + " does not fit in " + what + ".");
            }
            return v;
        }

        public int AsInt32() { return (int)AsInteger("Int32", int.MinValue, int.MaxValue); }

        public static implicit operator MessagePackObject(bool value) { return new MessagePackObject(value); }
        public static implicit operator MessagePackObject(int value) { return new MessagePackObject(value); }
        public static implicit operator MessagePackObject(string value) { return new MessagePackObject(value); }


        public static bool operator ==(MessagePackObject left, MessagePackObject right) { return left.Equals(right); }
        public static bool operator !=(MessagePackObject left, MessagePackObject right) { return !left.Equals(right); }

        public bool Equals(MessagePackObject other)
        {
            object a = m_value, b = other.m_value;
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            if (IsNumber(a) && IsNumber(b))
            {
                return (a is double || b is double) ? Convert.ToDouble(a) == Convert.ToDouble(b) : Convert.ToDecimal(a) == Convert.ToDecimal(b);
            }
            if (a is string && b is string)
            {
                return (string)a == (string)b;
            }
            if ((a is string || a is byte[]) && (b is string || b is byte[]))
            {
                return AsBinary().SequenceEqual(other.AsBinary());
            }
            IList<MessagePackObject> la = a as IList<MessagePackObject>, lb = b as IList<MessagePackObject>;
            if (la != null && lb != null)
            {
                return la.SequenceEqual(lb);
            }
            MessagePackObjectDictionary da = a as MessagePackObjectDictionary, db = b as MessagePackObjectDictionary;
            if (da != null && db != null)
            {
                MessagePackObject v;
                return da.Count == db.Count && da.All(p => db.TryGetValue(p.Key, out v) && v.Equals(p.Value));
            }
            return a.Equals(b);
        }

        private static bool IsNumber(object v)
        {
            return v is long || v is ulong || v is double;
        }

        public override bool Equals(object obj)
        {
            return obj is MessagePackObject && Equals((MessagePackObject)obj);
        }

        public override int GetHashCode()
        {
            if (m_value == null)
            {
                return 0;
            }
            if (IsNumber(m_value))
            {
                return Convert.ToDouble(m_value).GetHashCode();
            }
            if (IsRaw)
            {
                return AsString().GetHashCode();
            }
            IList<MessagePackObject> l = m_value as IList<MessagePackObject>;
            if (l != null)
            {
                return l.Count;
            }
            MessagePackObjectDictionary d = m_value as MessagePackObjectDictionary;
            return d != null ? d.Count : m_value.GetHashCode();
        }

        // As MsgPack.Cli: a string shows as itself, containers in a JSON-like form.
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Append(sb, false);
            return sb.ToString();
        }

        private void Append(StringBuilder sb, bool quoted)
        {
            if (m_value == null)
            {
                sb.Append(quoted ? "null" : "");
            }
            else if (m_value is bool)
            {
                sb.Append((bool)m_value ? "true" : "false");
            }
            else if (m_value is double)
            {
                sb.Append(((double)m_value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (IsNumber(m_value))
            {
                sb.Append(Convert.ToString(m_value, CultureInfo.InvariantCulture));
            }
            else if (IsRaw)
            {
                sb.Append(quoted ? Newtonsoft.Json.JsonConvert.ToString(AsString()) : AsString());
            }
            else if (m_value is MessagePackObjectDictionary)
            {
                sb.Append("{ ");
                bool first = true;
                foreach (KeyValuePair<MessagePackObject, MessagePackObject> p in (MessagePackObjectDictionary)m_value)
                {
                    sb.Append(first ? "" : ", ");
                    p.Key.Append(sb, true);
                    sb.Append(" : ");
                    p.Value.Append(sb, true);
                    first = false;
                }
                sb.Append(" }");
            }
            else
            {
                sb.Append("[ ");
                bool first = true;
                foreach (MessagePackObject item in (IList<MessagePackObject>)m_value)
                {
                    sb.Append(first ? "" : ", ");
                    item.Append(sb, true);
                    first = false;
                }
                sb.Append(" ]");
            }
        }
    }

    // A msgpack map; keeps insertion order while nothing is removed.
    public class MessagePackObjectDictionary : Dictionary<MessagePackObject, MessagePackObject>
    {
        public MessagePackObjectDictionary()
        {
        }

        public MessagePackObjectDictionary(int capacity) : base(capacity)
        {
        }
    }
}
