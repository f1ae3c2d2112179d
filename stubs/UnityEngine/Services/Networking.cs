// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers, WWWForm, multipart sections): there is
// no network here, so every request that is sent ends at the end of the frame with a connection error
// (isNetworkError true, responseCode 0, error text set, nothing downloaded).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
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

    public abstract class DownloadHandler : IDisposable
    {
        private bool m_isDone;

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
    }

    public abstract class UploadHandler : IDisposable
    {
        private readonly byte[] m_data;

        internal UploadHandler(byte[] data)
        {
            m_data = data ?? new byte[0];
        }

        public string contentType { get; set; }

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
        public const string kHttpVerbPOST = "POST";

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

        public string url { get; set; }

        public string method { get; set; }

        public int timeout { get; set; }

        public bool chunkedTransfer { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        /// <summary>Always 0: no server ever answers here.</summary>
        public long responseCode
        {
            get { return 0; }
        }

        public bool isNetworkError
        {
            get { return m_result == Result.ConnectionError; }
        }

        public bool isHttpError
        {
            get { return m_result == Result.ProtocolError; }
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
    }
}
