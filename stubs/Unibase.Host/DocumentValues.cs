/*
 * Holds a document's columns in one dictionary behind dynamic access. A member read of a missing
 * column fails at the binder, while an index read of one throws KeyNotFoundException, and both
 * kinds of write add or replace. Conversion to a program type goes through the JSON text, so the
 * type's members are filled by name as Json.NET maps them, and conversion to any single value type
 * throws InvalidCastException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace Unibase.Host
{
    /// <summary>Stand-in (Unibase platform host): the values of one document of a posted form, as the host
    /// hands them in DocParameter.Parameters (and an object posted inside the form's values): read by column
    /// through dynamic both as members (p.name) and by index (p["name"]), and as a dictionary; converted
    /// (Convert.ChangeType) into a type of the program by its members; its text is its JSON.</summary>
    public class DocumentValues : DynamicObject, IDictionary<string, object>, System.IConvertible
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key] { get => _values[key]; set => _values[key] = value; }

        public override bool TryGetMember(GetMemberBinder binder, out object result) => _values.TryGetValue(binder.Name, out result);

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _values[binder.Name] = value;
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = _values[indexes[0]?.ToString()];
            return true;
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            _values[indexes[0]?.ToString()] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => _values.Keys;

        public override string ToString() => Newtonsoft.Json.JsonConvert.SerializeObject(_values);
        public object ToType(System.Type conversionType, System.IFormatProvider provider) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject(ToString(), conversionType);
        public System.TypeCode GetTypeCode() => System.TypeCode.Object;
        public string ToString(System.IFormatProvider provider) => ToString();
        private static System.InvalidCastException NoValue() => new System.InvalidCastException("An object is no single value");
        public bool ToBoolean(System.IFormatProvider provider) => throw NoValue();
        public byte ToByte(System.IFormatProvider provider) => throw NoValue();
        public char ToChar(System.IFormatProvider provider) => throw NoValue();
        public System.DateTime ToDateTime(System.IFormatProvider provider) => throw NoValue();
        public decimal ToDecimal(System.IFormatProvider provider) => throw NoValue();
        public double ToDouble(System.IFormatProvider provider) => throw NoValue();
        public short ToInt16(System.IFormatProvider provider) => throw NoValue();
        public int ToInt32(System.IFormatProvider provider) => throw NoValue();
        public long ToInt64(System.IFormatProvider provider) => throw NoValue();
        public sbyte ToSByte(System.IFormatProvider provider) => throw NoValue();
        public float ToSingle(System.IFormatProvider provider) => throw NoValue();
        public ushort ToUInt16(System.IFormatProvider provider) => throw NoValue();
        public uint ToUInt32(System.IFormatProvider provider) => throw NoValue();
        public ulong ToUInt64(System.IFormatProvider provider) => throw NoValue();

        public ICollection<string> Keys => _values.Keys;
        public ICollection<object> Values => _values.Values;
        public int Count => _values.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => _values.Add(key, value);
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public bool Remove(string key) => _values.Remove(key);
        public bool TryGetValue(string key, out object value) => _values.TryGetValue(key, out value);
        public void Add(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_values).Add(item);
        public void Clear() => _values.Clear();
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_values).Contains(item);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_values).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_values).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();
    }
}
