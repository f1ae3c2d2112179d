// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers, WWWForm, multipart sections): there is
// no network here, so every request that is sent ends at the end of the frame with a connection error
// (isNetworkError true, responseCode 0, error text set, nothing downloaded).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<string> m_fieldNames = new List<string>();
        private readonly List<byte[]> m_fieldData = new List<byte[]>();
        private readonly List<string> m_fileNames = new List<string>();
        private readonly List<string> m_mimeTypes = new List<string>();

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_fieldNames.Add(fieldName);
            m_fieldData.Add(e.GetBytes(value ?? string.Empty));
            m_fileNames.Add(null);
            m_mimeTypes.Add(null);
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            AddBinaryData(fieldName, contents, null, null);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_fieldNames.Add(fieldName);
            m_fieldData.Add(contents ?? new byte[0]);
            m_fileNames.Add(fileName ?? fieldName + ".dat");
            m_mimeTypes.Add(mimeType ?? "application/octet-stream");
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var result = new Dictionary<string, string>();
                result["Content-Type"] = "application/x-www-form-urlencoded";
                return result;
            }
        }

        /// <summary>The fields URL-encoded (name=value&amp;…), as Unity sends a form without files.</summary>
        public byte[] data
        {
            get
            {
                var builder = new StringBuilder();
                for (int i = 0; i < m_fieldNames.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.Append('&');
                    }
                    builder.Append(Uri.EscapeDataString(m_fieldNames[i]));
                    builder.Append('=');
                    builder.Append(Uri.EscapeDataString(Encoding.UTF8.GetString(m_fieldData[i])));
                }
                return Encoding.UTF8.GetBytes(builder.ToString());
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly string m_name;
        private readonly byte[] m_data;
        private readonly string m_contentType;

        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            if (data == null || data.Length < 1)
            {
                throw new ArgumentException("Cannot create a multipart form data section without body data");
            }
            m_name = name;
            m_data = data;
            m_contentType = contentType;
        }

        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null)
        {
        }

        public MultipartFormDataSection(byte[] data) : this(null, data)
        {
        }

        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentException("Cannot create a multipart form data section without body data");
            }
            Encoding e = encoding ?? Encoding.UTF8;
            m_name = name;
            m_data = e.GetBytes(data);
            m_contentType = (contentType ?? "text/plain") + "; encoding=" + e.WebName;
        }

        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType)
        {
        }

        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain")
        {
        }

        public MultipartFormDataSection(string data) : this(null, data)
        {
        }

        public string sectionName
        {
            get { return m_name; }
        }

        public byte[] sectionData
        {
            get { return m_data; }
        }

        public string fileName
        {
            get { return null; }
        }

        public string contentType
        {
            get { return m_contentType; }
        }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        private readonly string m_name;
        private readonly byte[] m_data;
        private readonly string m_fileName;
        private readonly string m_contentType;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            if (data == null || data.Length < 1)
            {
                throw new ArgumentException("Cannot create a multipart form file section without body data");
            }
            m_name = name ?? "file";
            m_data = data;
            m_fileName = fileName ?? "file.dat";
            m_contentType = contentType ?? "application/octet-stream";
        }

        public MultipartFormFileSection(byte[] data) : this(null, data, null, null)
        {
        }

        public string sectionName
        {
            get { return m_name; }
        }

        public byte[] sectionData
        {
            get { return m_data; }
        }

        public string fileName
        {
            get { return m_fileName; }
        }

        public string contentType
        {
            get { return m_contentType; }
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        private bool m_isDone;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        protected virtual byte[] GetData()
        {
            return null;
        }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes != null ? Encoding.UTF8.GetString(bytes) : string.Empty;
        }

        internal void MarkDone()
        {
            m_isDone = true;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly byte[] m_data = new byte[0];

        protected override byte[] GetData()
        {
            return m_data;
        }

        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler != null ? www.downloadHandler.text : string.Empty;
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        private readonly byte[] m_data;

        internal UploadHandler(byte[] data)
        {
            m_data = data ?? new byte[0];
        }

        public byte[] data
        {
            get { return m_data; }
        }

        public string contentType { get; set; }

        public float progress
        {
            get { return 0f; }
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data)
        {
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4,
        }

        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool m_sent;
        private bool m_done;
        private bool m_disposed;
        private string m_error;
        private Result m_result = Result.InProgress;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
            timeout = 0;
            chunkedTransfer = false;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri) : this(uri.ToString())
        {
        }

        public string url { get; set; }

        public Uri uri
        {
            get { return new Uri(url); }
            set { url = value.ToString(); }
        }

        public string method { get; set; }

        public int timeout { get; set; }

        public bool chunkedTransfer { get; set; }

        public bool useHttpContinue { get; set; }

        public int redirectLimit { get; set; } = 32;

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        /// <summary>Always 0: no server ever answers here.</summary>
        public long responseCode
        {
            get { return 0; }
        }

        public bool isDone
        {
            get { return m_done; }
        }

        public bool isNetworkError
        {
            get { return m_result == Result.ConnectionError; }
        }

        public bool isHttpError
        {
            get { return m_result == Result.ProtocolError; }
        }

        public Result result
        {
            get { return m_result; }
        }

        public string error
        {
            get { return m_error; }
        }

        public float downloadProgress
        {
            get { return m_done ? 1f : 0f; }
        }

        public float uploadProgress
        {
            get { return m_done ? 1f : 0f; }
        }

        public ulong downloadedBytes
        {
            get { return 0; }
        }

        public ulong uploadedBytes
        {
            get { return 0; }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            if (value == null)
            {
                throw new ArgumentException("Cannot set a Request header with a null");
            }
            if (m_sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            }
            m_headers[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            string value;
            return m_headers.TryGetValue(name, out value) ? value : null;
        }

        public string GetResponseHeader(string name)
        {
            return null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return null;
        }

        /// <summary>Starts the request; with no network, it ends at the end of this frame with a connection
        /// error. The operation returned can be yielded in a coroutine.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("UnityWebRequest");
            }
            if (m_sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent and its original operation cannot be used");
            }
            m_sent = true;
            var operation = new UnityWebRequestAsyncOperation(this);
            ServicesFrame.AtEndOfFrame(() =>
            {
                m_error = "Cannot resolve destination host";
                m_result = Result.ConnectionError;
                m_done = true;
                if (downloadHandler != null)
                {
                    downloadHandler.MarkDone();
                }
                operation.Complete();
            });
            return operation;
        }

        public void Abort()
        {
            if (m_sent && !m_done)
            {
                m_error = "Request aborted";
                m_result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? string.Empty));
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(postData ?? string.Empty))));
            request.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return request;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            request.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return request;
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            return Post(uri, multipartFormSections, GenerateBoundary());
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            byte[] body = SerializeFormSections(multipartFormSections, boundary);
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
            request.uploadHandler.contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary);
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (KeyValuePair<string, string> field in formFields)
            {
                form.AddField(field.Key, field.Value);
            }
            return Post(uri, form);
        }

        public static string EscapeURL(string s)
        {
            return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public static string UnEscapeURL(string s)
        {
            return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        public static byte[] GenerateBoundary()
        {
            var random = new System.Random();
            var boundary = new byte[40];
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            for (int i = 0; i < boundary.Length; i++)
            {
                boundary[i] = (byte)chars[random.Next(chars.Length)];
            }
            return boundary;
        }

        /// <summary>The multipart/form-data body of the sections, between the boundary lines.</summary>
        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            if (multipartFormSections == null || multipartFormSections.Count == 0)
            {
                return null;
            }
            string boundaryText = Encoding.UTF8.GetString(boundary);
            var body = new List<byte>();
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                var head = new StringBuilder();
                head.Append("\r\n--").Append(boundaryText).Append("\r\n");
                head.Append("Content-Disposition: form-data");
                if (!string.IsNullOrEmpty(section.sectionName))
                {
                    head.Append("; name=\"").Append(section.sectionName).Append('"');
                }
                if (!string.IsNullOrEmpty(section.fileName))
                {
                    head.Append("; filename=\"").Append(section.fileName).Append('"');
                }
                head.Append("\r\n");
                if (!string.IsNullOrEmpty(section.contentType))
                {
                    head.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                }
                head.Append("\r\n");
                body.AddRange(Encoding.UTF8.GetBytes(head.ToString()));
                body.AddRange(section.sectionData);
            }
            body.AddRange(Encoding.UTF8.GetBytes("\r\n--" + boundaryText + "--"));
            return body.ToArray();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest m_request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            m_request = request;
        }

        public UnityWebRequest webRequest
        {
            get { return m_request; }
        }
    }
}
