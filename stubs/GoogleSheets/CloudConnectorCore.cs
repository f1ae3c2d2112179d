// Stand-in for Google Sheets For Unity (GSFU): CloudConnectorCore, which asks a Google Apps Script web app for
// spreadsheet tables and reports the answer through UnityEvents; and GSFUJsonHelper, which reads a JSON
// array of rows. There is no network to Google here: every request fails, on the next frame, through
// errorResponseCallback as a failed connection does, and processedResponseCallback is not raised; callers
// fall back to their local data.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.Events;

public class CloudConnectorCore
{
    public enum QueryType
    {
        createObject,
        createTable,
        updateObjects,
        deleteObjects,
        getObjects,
        getTable,
        getAllTables,
        getCellValue,
        setCellValue,
    }

    [Serializable]
    public class CallBackEventProcessed : UnityEvent<QueryType, List<string>, List<string>>
    {
    }

    [Serializable]
    public class CallBackEventRaw : UnityEvent<string>
    {
    }

    public static CallBackEventProcessed processedResponseCallback = new CallBackEventProcessed();
    public static CallBackEventRaw errorResponseCallback = new CallBackEventRaw();

    public static void GetAllTables(bool runtime = true)
    {
        _request(QueryType.getAllTables);
    }

    private static void _request(QueryType query)
    {
        GameObject go = new GameObject("CloudConnectorRequest");
        UnityEngine.Object.DontDestroyOnLoad(go);
        CloudConnectorRequest request = go.AddComponent<CloudConnectorRequest>();
        request.Query = query;
        request.Frame = Time.frameCount;
    }

    // The request in flight: fails on a later frame than the one it was made in, then goes away.
    internal class CloudConnectorRequest : MonoBehaviour
    {
        public QueryType Query;
        public int Frame;

        private void Update()
        {
            if (Time.frameCount <= Frame)
            {
                return;
            }
            Destroy(gameObject);
            errorResponseCallback.Invoke("Connection error: cannot resolve destination host (" + Query + ")");
        }
    }
}

public static class GSFUJsonHelper
{
    private sealed class UnityFieldsResolver : DefaultContractResolver
    {
        public static readonly UnityFieldsResolver Instance = new UnityFieldsResolver();

        // As Unity's JSON reader: public fields and [SerializeField] fields, no properties.
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            List<MemberInfo> members = new List<MemberInfo>();
            for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || field.Name.IndexOf('<') >= 0)
                    {
                        continue;
                    }
                    if (field.IsPublic || _hasSerializeField(field))
                    {
                        members.Add(field);
                    }
                }
            }
            return members;
        }

        private static bool _hasSerializeField(FieldInfo field)
        {
            foreach (object attribute in field.GetCustomAttributes(true))
            {
                if (attribute.GetType().Name == "SerializeField")
                {
                    return true;
                }
            }
            return false;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            property.ValueProvider = new ReflectionValueProvider(member);
            return property;
        }
    }

    // The rows of a JSON array (as the web app sends a sheet) read into T's fields.
    public static T[] JsonArray<T>(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return new T[0];
        }
        JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = UnityFieldsResolver.Instance,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Error = (sender, args) => args.ErrorContext.Handled = true
        };
        return JsonConvert.DeserializeObject<T[]>(json, settings) ?? new T[0];
    }
}
