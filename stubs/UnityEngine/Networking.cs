// Stand-in for UnityEngine.Networking: UnityWebRequest on HttpClient. The WEB_STANDIN variable (e.g. http://127.0.0.1:5080)
// sends every request to that address with its path and query kept; an https request consults the certificate handler. As
// in Unity, a request is created on the main thread only, and a failed one sets error, not downloadHandler.error.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Numba.Awaiting.Engine;

namespace UnityEngine
{
    /// <summary>
    /// Collects form fields and sends GET or POST requests on a worker task through HttpClient. The
    /// returned operation is marked done once the response has been read or a connection error has
    /// been recorded.
    /// </summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }
}

namespace UnityEngine.Networking
{
    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        internal bool Validate(byte[] certificateData) => ValidateCertificate(certificateData);
        public void Dispose() { }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        public string error { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private readonly string _url;
        private readonly HttpMethod _method;
        private readonly WWWForm _form;
        public CertificateHandler certificateHandler;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public Result result { get; private set; }
        public string error { get; private set; }

        private UnityWebRequest(string url, HttpMethod method, WWWForm form)
        {
            if (!ContextHelper.IsMainThread) throw new InvalidOperationException("Create can only be called from the main thread.");
            _url = url; _method = method; _form = form;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get, null);
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, HttpMethod.Post, formData);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try { await Send(); }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
                {
                    Fail(Result.ConnectionError, "Cannot connect to destination host");
                }
                operation.isDone = true;
            });
            return operation;
        }

        private async Task Send()
        {
            var uri = new Uri(_url);
            var standIn = Environment.GetEnvironmentVariable("WEB_STANDIN");
            if (!string.IsNullOrEmpty(standIn)) uri = new Uri(standIn.TrimEnd('/') + uri.PathAndQuery);
            using var handler = new HttpClientHandler();
            if (uri.Scheme == "https" && certificateHandler != null)
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => certificateHandler.Validate(certificate?.RawData);
            // A 30-second timeout applies here, whereas Unity's default timeout of 0 means no
            // limit.
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
            using var request = new HttpRequestMessage(_method, uri);
            if (_form != null) request.Content = new FormUrlEncodedContent(_form.fields);
            using var response = await client.SendAsync(request);
            downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
            if (response.IsSuccessStatusCode) result = Result.Success;
            else Fail(Result.ProtocolError, $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}");
        }

        private void Fail(Result failure, string message)
        {
            result = failure;
            error = message;
        }

        /// <summary>
        /// Empty here, whereas in Unity Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
