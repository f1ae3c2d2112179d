// Stand-in for FullSerializer: fsData, the JSON tree (null, bool, Int64, double, string, list, dictionary)
// that the serializer produces and consumes, with fsJsonParser and fsJsonPrinter; text is read and written
// through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    public enum fsDataType
    {
        Array,
        Object,
        Double,
        Int64,
        Boolean,
        String,
        Null
    }

    public sealed class fsData
    {
        private object m_value;
        public static readonly fsData Null = new fsData();

        public fsData()
        {
            m_value = null;
        }

        public fsData(bool boolean)
        {
            m_value = boolean;
        }

        public fsData(double f)
        {
            m_value = f;
        }

        public fsData(long i)
        {
            m_value = i;
        }

        public fsData(string str)
        {
            m_value = str;
        }

        public fsData(Dictionary<string, fsData> dict)
        {
            m_value = dict;
        }

        public fsData(List<fsData> list)
        {
            m_value = list;
        }

        public static fsData CreateDictionary()
        {
            return new fsData(new Dictionary<string, fsData>(StringComparer.Ordinal));
        }

        public static fsData CreateList()
        {
            return new fsData(new List<fsData>());
        }

        public fsDataType Type
        {
            get
            {
                if (m_value == null) return fsDataType.Null;
                if (m_value is double) return fsDataType.Double;
                if (m_value is long) return fsDataType.Int64;
                if (m_value is bool) return fsDataType.Boolean;
                if (m_value is string) return fsDataType.String;
                if (m_value is Dictionary<string, fsData>) return fsDataType.Object;
                return fsDataType.Array;
            }
        }

        public bool IsNull { get { return m_value == null; } }

        public double AsDouble { get { return _cast<double>(); } }
        public long AsInt64 { get { return _cast<long>(); } }
        public bool AsBool { get { return _cast<bool>(); } }
        public string AsString { get { return _cast<string>(); } }
        public Dictionary<string, fsData> AsDictionary { get { return _cast<Dictionary<string, fsData>>(); } }
        public List<fsData> AsList { get { return _cast<List<fsData>>(); } }

        private T _cast<T>()
        {
            if (m_value is T)
            {
                return (T)m_value;
            }
            throw new InvalidCastException("Unable to cast <" + this + "> (with type = " + Type + ") to type " + typeof(T));
        }

        public override string ToString()
        {
            return fsJsonPrinter.CompressedJson(this);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as fsData);
        }

        public bool Equals(fsData other)
        {
            if (ReferenceEquals(other, null) || Type != other.Type)
            {
                return false;
            }
            switch (Type)
            {
                case fsDataType.Null:
                    return true;
                case fsDataType.Array:
                    List<fsData> list = AsList, otherList = other.AsList;
                    return list.Count == otherList.Count && list.Zip(otherList, (a, b) => a.Equals(b)).All(x => x);
                case fsDataType.Object:
                    Dictionary<string, fsData> dict = AsDictionary, otherDict = other.AsDictionary;
                    if (dict.Count != otherDict.Count)
                    {
                        return false;
                    }
                    foreach (KeyValuePair<string, fsData> pair in dict)
                    {
                        fsData otherValue;
                        if (!otherDict.TryGetValue(pair.Key, out otherValue) || !pair.Value.Equals(otherValue))
                        {
                            return false;
                        }
                    }
                    return true;
                default:
                    return m_value.Equals(other.m_value);
            }
        }

        public override int GetHashCode()
        {
            return m_value != null ? m_value.GetHashCode() : 0;
        }

        public static bool operator ==(fsData a, fsData b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(fsData a, fsData b)
        {
            return !(a == b);
        }

        // Conversions to and from Newtonsoft's tree.

        internal static fsData FromToken(JToken token)
        {
            if (token == null)
            {
                return new fsData();
            }
            switch (token.Type)
            {
                case JTokenType.Object:
                    fsData dict = CreateDictionary();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dict.AsDictionary[property.Name] = FromToken(property.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    fsData list = CreateList();
                    foreach (JToken item in (JArray)token)
                    {
                        list.AsList.Add(FromToken(item));
                    }
                    return list;
                case JTokenType.Integer:
                    object integer = ((JValue)token).Value;
                    if (integer is System.Numerics.BigInteger)
                    {
                        return new fsData((double)(System.Numerics.BigInteger)integer);
                    }
                    return new fsData(Convert.ToInt64(integer, CultureInfo.InvariantCulture));
                case JTokenType.Float:
                    return new fsData(Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture));
                case JTokenType.Boolean:
                    return new fsData((bool)token);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return new fsData();
                case JTokenType.Date:
                    object date = ((JValue)token).Value;
                    if (date is DateTimeOffset)
                    {
                        return new fsData(((DateTimeOffset)date).ToString("o", CultureInfo.InvariantCulture));
                    }
                    return new fsData(((DateTime)date).ToString("o", CultureInfo.InvariantCulture));
                default:
                    JValue value = token as JValue;
                    return new fsData(value != null ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString());
            }
        }

        internal JToken ToToken()
        {
            switch (Type)
            {
                case fsDataType.Null:
                    return JValue.CreateNull();
                case fsDataType.Array:
                    JArray array = new JArray();
                    foreach (fsData item in AsList)
                    {
                        array.Add(item.ToToken());
                    }
                    return array;
                case fsDataType.Object:
                    JObject obj = new JObject();
                    foreach (KeyValuePair<string, fsData> pair in AsDictionary)
                    {
                        obj[pair.Key] = pair.Value.ToToken();
                    }
                    return obj;
                case fsDataType.Double:
                    return new JValue(AsDouble);
                case fsDataType.Int64:
                    return new JValue(AsInt64);
                case fsDataType.Boolean:
                    return new JValue(AsBool);
                default:
                    return new JValue(AsString);
            }
        }
    }

    public static class fsJsonParser
    {
        public static fsResult Parse(string input, out fsData data)
        {
            if (string.IsNullOrEmpty(input))
            {
                data = default(fsData);
                return fsResult.Fail("No input");
            }
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(input)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    JToken token = JToken.ReadFrom(reader);
                    data = fsData.FromToken(token);
                    return fsResult.Success;
                }
            }
            catch (JsonException ex)
            {
                data = default(fsData);
                return fsResult.Fail(ex.Message);
            }
        }

        // Parses the text; throws when it is not JSON.
        public static fsData Parse(string input)
        {
            fsData data;
            Parse(input, out data).AssertSuccess();
            return data;
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data)
        {
            return _print(data, Formatting.None);
        }

        public static string PrettyJson(fsData data)
        {
            return _print(data, Formatting.Indented);
        }

        private static string _print(fsData data, Formatting formatting)
        {
            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = formatting;
                writer.Indentation = 4;
                (data ?? fsData.Null).ToToken().WriteTo(writer);
            }
            return text.ToString();
        }
    }
}
