// Stand-in for the BestHTTP library: sends requests for real with System.Net.Http.HttpClient on a
// worker thread and hands each finished one to HTTPUpdateDelegator, whose Update runs its callback
// on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public static class HTTPManager
    {
        private static readonly ConcurrentQueue<Finished> s_finished = new ConcurrentQueue<Finished>();

        public static bool KeepAliveDefaultValue = true;

        /// <summary>The ConnectTimeout that a new request starts with.</summary>
        public static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);

        /// <summary>The Timeout that a new request starts with.</summary>
        public static TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);

        public static HTTPRequest SendRequest(HTTPRequest request)
        {
            HTTPUpdateDelegator.CheckInstance();
            if (request.State == HTTPRequestStates.Queued || request.State == HTTPRequestStates.Processing)
            {
                return request;
            }
            request.State = HTTPRequestStates.Processing;
            request.Response = null;
            request.Exception = null;
            request.AbortRequested = false;
            request.Cancellation = new CancellationTokenSource();

            // The message is built here, on the main thread, from what the game set on the request.
            HttpRequestMessage message;
            try
            {
                message = BuildMessage(request);
            }
            catch (Exception e)
            {
                s_finished.Enqueue(new Finished(request, HTTPRequestStates.Error, null, e));
                return request;
            }
            TimeSpan connectTimeout = request.ConnectTimeout;
            TimeSpan timeout = request.Timeout;
            CancellationTokenSource cancellation = request.Cancellation;
            Task.Run(() => Process(request, message, connectTimeout, timeout, cancellation));
            return request;
        }

        /// <summary>Called by HTTPUpdateDelegator.Update: runs the callbacks of the requests that have finished.</summary>
        internal static void OnUpdate()
        {
            Finished finished;
            while (s_finished.TryDequeue(out finished))
            {
                HTTPRequest request = finished.Request;
                request.State = finished.State;
                request.Response = finished.Response;
                request.Exception = finished.Exception;
                if (request.Cancellation != null)
                {
                    request.Cancellation.Dispose();
                    request.Cancellation = null;
                }
                // An exception from the game's callback goes to the frame loop, which logs it; the
                // requests still queued get their callbacks on the next frames.
                if (request.Callback != null)
                {
                    request.Callback(request, finished.Response);
                }
            }
        }

        private static HttpRequestMessage BuildMessage(HTTPRequest request)
        {
            var message = new HttpRequestMessage(ToHttpMethod(request.MethodType), request.Uri);
            if (request.RawData != null)
            {
                message.Content = new ByteArrayContent(request.RawData);
            }
            else if (request.Fields.Count > 0)
            {
                message.Content = new FormUrlEncodedContent(request.Fields);
            }
            if (!request.IsKeepAlive)
            {
                message.Headers.ConnectionClose = true;
            }
            foreach (KeyValuePair<string, List<string>> header in request.Headers)
            {
                if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    continue;
                }
                // Content-Type and the other body headers go on the body (an empty one when the
                // game set none, except for GET and HEAD); Content-Length is always worked out.
                if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (message.Content == null && request.MethodType != HTTPMethods.Get && request.MethodType != HTTPMethods.Head)
                {
                    message.Content = new ByteArrayContent(new byte[0]);
                }
                if (message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private static HttpMethod ToHttpMethod(HTTPMethods method)
        {
            switch (method)
            {
                case HTTPMethods.Head: return HttpMethod.Head;
                case HTTPMethods.Post: return HttpMethod.Post;
                case HTTPMethods.Put: return HttpMethod.Put;
                case HTTPMethods.Delete: return HttpMethod.Delete;
                case HTTPMethods.Patch: return HttpMethod.Patch;
                default: return HttpMethod.Get;
            }
        }

        /// <summary>
        /// Each request gets its own HttpClient and handler, which are disposed when it ends. No
        /// connection is ever reused, even with keep-alive, unlike BestHTTP, which pools open
        /// connections for later requests. UseCookies is off, so no cookie is stored or sent unless
        /// the game sets a Cookie header itself, where BestHTTP keeps cookies in its CookieJar.
        /// </summary>
        private static async Task Process(HTTPRequest request, HttpRequestMessage message, TimeSpan connectTimeout, TimeSpan timeout, CancellationTokenSource cancellation)
        {
            // The request's Timeout counts from the moment its connection is open, so each request
            // gets its own handler, whose connect step starts that clock.
            var handler = new SocketsHttpHandler
            {
                UseProxy = false,
                UseCookies = false,
                AllowAutoRedirect = true,
                AutomaticDecompression = DecompressionMethods.All,
                ConnectCallback = async (context, token) =>
                {
                    var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                    try
                    {
                        using (var connectCancellation = CancellationTokenSource.CreateLinkedTokenSource(token))
                        {
                            if (connectTimeout > TimeSpan.Zero)
                            {
                                connectCancellation.CancelAfter(connectTimeout);
                            }
                            try
                            {
                                await socket.ConnectAsync(context.DnsEndPoint, connectCancellation.Token).ConfigureAwait(false);
                            }
                            catch (OperationCanceledException) when (!token.IsCancellationRequested)
                            {
                                throw new ConnectTimeoutException();
                            }
                        }
                        if (timeout > TimeSpan.Zero)
                        {
                            cancellation.CancelAfter(timeout);
                        }
                        return new NetworkStream(socket, true);
                    }
                    catch
                    {
                        socket.Dispose();
                        throw;
                    }
                }
            };
            Finished finished;
            using (var client = new HttpClient(handler))
            {
                client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                try
                {
                    using (HttpResponseMessage answer = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellation.Token).ConfigureAwait(false))
                    {
                        byte[] data = await answer.Content.ReadAsByteArrayAsync(cancellation.Token).ConfigureAwait(false);
                        var headers = new Dictionary<string, List<string>>();
                        CopyHeaders(answer.Headers, headers);
                        CopyHeaders(answer.Content.Headers, headers);
                        var response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase ?? string.Empty, data, headers);
                        finished = new Finished(request, HTTPRequestStates.Finished, response, null);
                    }
                }
                catch (Exception e)
                {
                    finished = new Finished(request, FailedState(request, e), null, e);
                }
                finally
                {
                    message.Dispose();
                }
            }
            s_finished.Enqueue(finished);
        }

        private static HTTPRequestStates FailedState(HTTPRequest request, Exception e)
        {
            if (request.AbortRequested)
            {
                return HTTPRequestStates.Aborted;
            }
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is ConnectTimeoutException)
                {
                    return HTTPRequestStates.ConnectionTimedOut;
                }
            }
            if (e is OperationCanceledException)
            {
                return HTTPRequestStates.TimedOut;
            }
            return HTTPRequestStates.Error;
        }

        private static void CopyHeaders(System.Net.Http.Headers.HttpHeaders from, Dictionary<string, List<string>> to)
        {
            foreach (KeyValuePair<string, IEnumerable<string>> header in from)
            {
                string name = header.Key.ToLowerInvariant();
                List<string> values;
                if (!to.TryGetValue(name, out values))
                {
                    values = new List<string>();
                    to[name] = values;
                }
                values.AddRange(header.Value);
            }
        }

        private sealed class ConnectTimeoutException : Exception
        {
            public ConnectTimeoutException()
                : base("The connection could not be opened in time.")
            {
            }
        }

        private sealed class Finished
        {
            public readonly HTTPRequest Request;
            public readonly HTTPRequestStates State;
            public readonly HTTPResponse Response;
            public readonly Exception Exception;

            public Finished(HTTPRequest request, HTTPRequestStates state, HTTPResponse response, Exception exception)
            {
                Request = request;
                State = state;
                Response = response;
                Exception = exception;
            }
        }
    }
}
