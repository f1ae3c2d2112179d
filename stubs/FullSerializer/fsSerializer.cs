// Stand-in for FullSerializer: fsSerializer, object <-> fsData, done by Newtonsoft.Json under FullSerializer's
// rules: public fields and auto-properties (and members marked [SerializeField]/[fsProperty]) are written,
// [fsIgnore] and [NonSerialized] members are not; enums are written by name ("A|B" for flags); "$type" is
// written when a value's type differs from the declared one; types without a default constructor are made
// without running one. Deserializing into an existing object fills it in place. References to engine
// objects (UnityEngine.Object) are left out: they are not data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
    public class fsSerializer
    {
        private readonly JsonSerializer m_json;

        public fsSerializer()
        {
            // ReferenceLoopHandling.Ignore drops any member whose value loops back to an object
            // already being written, so a cyclic graph comes back without those links.
            // FullSerializer keeps them by writing "$id" and "$ref" entries.
            m_json = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = fsContractResolver.Instance,
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = fsTypeBinder.Instance,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
                Converters = new List<JsonConverter> { new fsEnumConverter(), new fsUnityObjectConverter() }
            });
        }

        public fsResult TrySerialize<T>(T instance, out fsData data)
        {
            return TrySerialize(typeof(T), instance, out data);
        }

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            if (instance == null)
            {
                data = new fsData();
                return fsResult.Success;
            }
            try
            {
                using (JTokenWriter writer = new JTokenWriter())
                {
                    m_json.Serialize(writer, instance, storageType);
                    data = fsData.FromToken(writer.Token);
                }
                return fsResult.Success;
            }
            catch (Exception ex)
            {
                data = new fsData();
                return fsResult.Fail(ex.Message);
            }
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object boxed = instance;
            fsResult result = TryDeserialize(data, typeof(T), ref boxed);
            if (result.Succeeded)
            {
                instance = (T)boxed;
            }
            return result;
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            if (data == null || data.IsNull)
            {
                if (!storageType.IsValueType || Nullable.GetUnderlyingType(storageType) != null)
                {
                    result = null;
                }
                return fsResult.Success;
            }
            try
            {
                JToken token = data.ToToken();
                if (result != null && !result.GetType().IsValueType && token.Type == JTokenType.Object && _canPopulate(result, (JObject)token))
                {
                    using (JsonReader reader = token.CreateReader())
                    {
                        m_json.Populate(reader, result);
                    }
                }
                else
                {
                    using (JsonReader reader = token.CreateReader())
                    {
                        result = m_json.Deserialize(reader, storageType);
                    }
                }
                return fsResult.Success;
            }
            catch (Exception ex)
            {
                return fsResult.Fail(ex.Message);
            }
        }

        // An existing object is filled in place when the data describes an object of its own type.
        private bool _canPopulate(object instance, JObject token)
        {
            if (!(m_json.ContractResolver.ResolveContract(instance.GetType()) is JsonObjectContract))
            {
                return false;
            }
            JToken typeName;
            if (token.TryGetValue("$type", out typeName) && typeName.Type == JTokenType.String)
            {
                Type named = fsTypeBinder.Instance.BindToType(null, (string)typeName);
                return named == null || named == instance.GetType();
            }
            return true;
        }
    }

    // Which members FullSerializer serializes.
    internal sealed class fsContractResolver : DefaultContractResolver
    {
        public static readonly fsContractResolver Instance = new fsContractResolver();

        private const BindingFlags k_Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            List<MemberInfo> members = new List<MemberInfo>();
            HashSet<string> names = new HashSet<string>();
            for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(k_Members))
                {
                    if (_isSerializedField(field) && names.Add(field.Name))
                    {
                        members.Add(field);
                    }
                }
                foreach (PropertyInfo property in type.GetProperties(k_Members))
                {
                    if (_isSerializedProperty(property) && names.Add(property.Name))
                    {
                        members.Add(property);
                    }
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Ignored = false;
            property.Readable = true;
            property.Writable = !(member is PropertyInfo) || ((PropertyInfo)member).GetSetMethod(true) != null;
            property.ValueProvider = new ReflectionValueProvider(member);
            fsPropertyAttribute rename = member.GetCustomAttribute<fsPropertyAttribute>(true);
            if (rename != null && !string.IsNullOrEmpty(rename.Name))
            {
                property.PropertyName = rename.Name;
            }
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface && !objectType.ContainsGenericParameters)
            {
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
            }
            return contract;
        }

        private static bool _isSerializedField(FieldInfo field)
        {
            if (field.Name.IndexOf('<') >= 0 || field.IsNotSerialized || _has(field, "fsIgnoreAttribute") || _isExcludedType(field.FieldType))
            {
                return false;
            }
            return field.IsPublic || _has(field, "SerializeField") || _has(field, "fsPropertyAttribute");
        }

        private static bool _isSerializedProperty(PropertyInfo property)
        {
            if (property.GetIndexParameters().Length > 0 || _has(property, "fsIgnoreAttribute") || _isExcludedType(property.PropertyType))
            {
                return false;
            }
            MethodInfo getter = property.GetGetMethod(true);
            MethodInfo setter = property.GetSetMethod(true);
            if (getter == null || setter == null)
            {
                return false;
            }
            if (_has(property, "fsPropertyAttribute") || _has(property, "SerializeField"))
            {
                return true;
            }
            bool isAuto = property.DeclaringType.GetField("<" + property.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic) != null;
            return getter.IsPublic && isAuto;
        }

        private static bool _isExcludedType(Type type)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type);
        }

        private static bool _has(MemberInfo member, string attributeName)
        {
            foreach (object attribute in member.GetCustomAttributes(true))
            {
                if (attribute.GetType().Name == attributeName)
                {
                    return true;
                }
            }
            return false;
        }
    }

    // "$type" names: the type's full name, found again in any loaded assembly.
    internal sealed class fsTypeBinder : ISerializationBinder
    {
        public static readonly fsTypeBinder Instance = new fsTypeBinder();

        private readonly Dictionary<string, Type> m_cache = new Dictionary<string, Type>();

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = serializedType.FullName;
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            lock (m_cache)
            {
                Type type;
                if (m_cache.TryGetValue(typeName, out type))
                {
                    return type;
                }
                type = Type.GetType(typeName, false);
                if (type == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(typeName, false);
                        if (type != null)
                        {
                            break;
                        }
                    }
                }
                if (type != null)
                {
                    m_cache[typeName] = type;
                }
                return type;
            }
        }
    }

    // Enums by name; flags as "A|B". Names or numbers are read.
    internal sealed class fsEnumConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            Type type = value.GetType();
            if (type.IsDefined(typeof(FlagsAttribute), false) && !Enum.IsDefined(type, value))
            {
                ulong bits = _bits(value);
                List<string> names = new List<string>();
                foreach (object flag in Enum.GetValues(type))
                {
                    ulong flagBits = _bits(flag);
                    if (flagBits != 0 && (bits & flagBits) == flagBits)
                    {
                        names.Add(Enum.GetName(type, flag));
                        bits &= ~flagBits;
                    }
                }
                if (bits == 0 && names.Count > 0)
                {
                    writer.WriteValue(string.Join("|", names.ToArray()));
                    return;
                }
            }
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Type enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (reader.TokenType == JsonToken.Null)
            {
                return Nullable.GetUnderlyingType(objectType) != null ? null : Activator.CreateInstance(enumType);
            }
            if (reader.TokenType == JsonToken.Integer)
            {
                return Enum.ToObject(enumType, Convert.ToInt64(reader.Value));
            }
            string text = Convert.ToString(reader.Value);
            ulong bits = 0;
            foreach (string part in text.Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                bits |= _bits(Enum.Parse(enumType, part.Trim()));
            }
            return Enum.ToObject(enumType, bits);
        }

        private static ulong _bits(object enumValue)
        {
            if (Convert.GetTypeCode(enumValue) == TypeCode.UInt64)
            {
                return Convert.ToUInt64(enumValue);
            }
            return unchecked((ulong)Convert.ToInt64(enumValue));
        }
    }

    // Engine objects inside collections are written as null and not read back.
    internal sealed class fsUnityObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteNull();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Skip();
            return existingValue;
        }
    }
}
