// Stand-in for the SimpleJSON copy shipped with I2 Localization (namespace I2.Loc.SimpleJSON): a JSON node
// tree with indexers by key and index, string value and typed readers (AsInt, AsFloat, AsBool, …). A missing
// key or index reads as an empty node ("" / 0 / false), which compares equal to null, as in SimpleJSON.
// Text is parsed by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace I2.Loc.SimpleJSON
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
    }

    public class JSONNode : IEnumerable
    {
        public virtual JSONNode this[int aIndex]
        {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[string aKey]
        {
            get { return null; }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public virtual void Add(JSONNode aItem)
        {
            Add("", aItem);
        }

        public virtual JSONNode Remove(string aKey)
        {
            return null;
        }

        public virtual JSONNode Remove(int aIndex)
        {
            return null;
        }

        public virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        public virtual int AsInt
        {
            get
            {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (int)v : 0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual float AsFloat
        {
            get
            {
                float v;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual double AsDouble
        {
            get
            {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual bool AsBool
        {
            get
            {
                bool v;
                if (bool.TryParse(Value, out v))
                {
                    return v;
                }
                return !string.IsNullOrEmpty(Value);
            }
            set { Value = value ? "true" : "false"; }
        }

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        public IEnumerator GetEnumerator()
        {
            return Childs.GetEnumerator();
        }

        public override string ToString()
        {
            return "JSONNode";
        }

        public virtual string ToJSON(int prefix)
        {
            return ToString();
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && a is JSONLazyCreator)
            {
                return true;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static JSONNode Parse(string aJSON)
        {
            JToken token = JsonConvert.DeserializeObject<JToken>(aJSON, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            return FromToken(token);
        }

        internal static JSONNode FromToken(JToken token)
        {
            if (token == null)
            {
                return null;
            }
            switch (token.Type)
            {
                case JTokenType.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj.Add(property.Name, FromToken(property.Value));
                    }
                    return obj;
                case JTokenType.Array:
                    JSONArray array = new JSONArray();
                    foreach (JToken item in (JArray)token)
                    {
                        array.Add(FromToken(item));
                    }
                    return array;
                case JTokenType.Boolean:
                    return new JSONData((bool)token);
                case JTokenType.Null:
                    return new JSONData("");
                default:
                    JValue value = token as JValue;
                    return new JSONData(value != null ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString());
            }
        }

        internal static string Escape(string aText)
        {
            return JsonConvert.ToString(aText ?? "");
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> m_list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_list.Count)
                {
                    return new JSONLazyCreator(this);
                }
                return m_list[aIndex];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_list.Count)
                {
                    m_list.Add(value);
                }
                else
                {
                    m_list[aIndex] = value;
                }
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            set { m_list.Add(value); }
        }

        public override int Count
        {
            get { return m_list.Count; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            m_list.Add(aItem);
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_list.Count)
            {
                return null;
            }
            JSONNode node = m_list[aIndex];
            m_list.RemoveAt(aIndex);
            return node;
        }

        public override IEnumerable<JSONNode> Childs
        {
            get { return m_list; }
        }

        public override string ToString()
        {
            return "[" + string.Join(", ", m_list.Select(n => n == null ? "null" : n.ToString()).ToArray()) + "]";
        }
    }

    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly List<KeyValuePair<string, JSONNode>> m_items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string aKey]
        {
            get
            {
                int index = _indexOf(aKey);
                return index >= 0 ? m_items[index].Value : new JSONLazyCreator(this, aKey);
            }
            set { Add(aKey, value); }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_items.Count)
                {
                    return null;
                }
                return m_items[aIndex].Value;
            }
            set
            {
                if (aIndex >= 0 && aIndex < m_items.Count)
                {
                    m_items[aIndex] = new KeyValuePair<string, JSONNode>(m_items[aIndex].Key, value);
                }
            }
        }

        public override int Count
        {
            get { return m_items.Count; }
        }

        public IEnumerable<string> Keys
        {
            get { return m_items.Select(pair => pair.Key); }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (string.IsNullOrEmpty(aKey))
            {
                aKey = Guid.NewGuid().ToString();
            }
            int index = _indexOf(aKey);
            if (index >= 0)
            {
                m_items[index] = new KeyValuePair<string, JSONNode>(aKey, aItem);
            }
            else
            {
                m_items.Add(new KeyValuePair<string, JSONNode>(aKey, aItem));
            }
        }

        public override JSONNode Remove(string aKey)
        {
            int index = _indexOf(aKey);
            if (index < 0)
            {
                return null;
            }
            JSONNode node = m_items[index].Value;
            m_items.RemoveAt(index);
            return node;
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_items.Count)
            {
                return null;
            }
            JSONNode node = m_items[aIndex].Value;
            m_items.RemoveAt(aIndex);
            return node;
        }

        public override IEnumerable<JSONNode> Childs
        {
            get { return m_items.Select(pair => pair.Value); }
        }

        IEnumerator<KeyValuePair<string, JSONNode>> IEnumerable<KeyValuePair<string, JSONNode>>.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        private int _indexOf(string key)
        {
            return m_items.FindIndex(pair => pair.Key == key);
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", m_items.Select(pair => Escape(pair.Key) + ":" + (pair.Value == null ? "null" : pair.Value.ToString())).ToArray()) + "}";
        }
    }

    public class JSONData : JSONNode
    {
        private string m_data;
        private readonly bool m_isString;

        public JSONData(string aData)
        {
            m_data = aData;
            m_isString = true;
        }

        public JSONData(float aData)
        {
            AsFloat = aData;
        }

        public JSONData(double aData)
        {
            AsDouble = aData;
        }

        public JSONData(bool aData)
        {
            AsBool = aData;
        }

        public JSONData(int aData)
        {
            AsInt = aData;
        }

        public override string Value
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public override string ToString()
        {
            return m_isString ? Escape(m_data) : m_data;
        }
    }

    // What a missing key or index reads as: empty, equal to null; assigning to it adds it to its parent.
    internal class JSONLazyCreator : JSONNode
    {
        private readonly JSONNode m_node;
        private readonly string m_key;

        public JSONLazyCreator(JSONNode aNode)
        {
            m_node = aNode;
        }

        public JSONLazyCreator(JSONNode aNode, string aKey)
        {
            m_node = aNode;
            m_key = aKey;
        }

        public override string Value
        {
            get { return ""; }
            set { _set(new JSONData(value)); }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set
            {
                JSONClass obj = new JSONClass();
                obj.Add(aKey, value);
                _set(obj);
            }
        }

        private void _set(JSONNode value)
        {
            if (m_key == null)
            {
                m_node.Add(value);
            }
            else
            {
                m_node.Add(m_key, value);
            }
        }

        public override string ToString()
        {
            return "";
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
