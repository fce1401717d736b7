// Stand-in for the BestHTTP library: one HTTP request with its method, headers, body and timeouts;
// HTTPManager.SendRequest sends it for real and its callback runs on the main thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public sealed class HTTPRequest
    {
        internal readonly Dictionary<string, List<string>> Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        internal CancellationTokenSource Cancellation;
        internal bool AbortRequested;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, HTTPManager.KeepAliveDefaultValue, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
            : this(uri, methodType, HTTPManager.KeepAliveDefaultValue, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            IsKeepAlive = isKeepAlive;
            Callback = callback;
            ConnectTimeout = HTTPManager.ConnectTimeout;
            Timeout = HTTPManager.RequestTimeout;
            State = HTTPRequestStates.Initial;
        }

        public Uri Uri { get; private set; }

        public HTTPMethods MethodType { get; set; }

        public bool IsKeepAlive { get; set; }

        /// <summary>The body as it is sent; when null, the fields added with AddField are sent as a form.</summary>
        public byte[] RawData { get; set; }

        public OnRequestFinishedDelegate Callback { get; set; }

        /// <summary>Time allowed to open the connection.</summary>
        public TimeSpan ConnectTimeout { get; set; }

        /// <summary>Time allowed for the request once the connection is open.</summary>
        public TimeSpan Timeout { get; set; }

        public HTTPRequestStates State { get; internal set; }

        public HTTPResponse Response { get; internal set; }

        /// <summary>Why the request failed, when its State is Error.</summary>
        public Exception Exception { get; internal set; }

        public void SetHeader(string name, string value)
        {
            Headers[name] = new List<string> { value };
        }
    }
}
