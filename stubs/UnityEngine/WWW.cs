// Stand-in for Unity's WWW download: a real HTTP GET with HttpClient, waited on by a coroutine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task m_task;

        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        public bool isDone { get { return m_task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public Texture2D texture
        {
            get { var t = new Texture2D(); t.LoadImage(bytes); return t; }
        }

        public WWW(string url)
        {
            this.url = url;
            m_task = Fetch();
        }

        async Task Fetch()
        {
            try
            {
                using (var response = await s_client.GetAsync(url))
                {
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                        responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        /// <summary>
        /// Does nothing in this stub, so the request keeps running, while Unity's WWW aborts an
        /// unfinished download when disposed.
        /// </summary>
        public void Dispose() { }
    }
}
