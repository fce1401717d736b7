// Stand-in for the BestHTTP library: the server's answer to a request (status, headers, body).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private string m_dataAsText;
        private Texture2D m_texture;

        internal HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
            Headers = headers;
        }

        public int StatusCode { get; private set; }

        public string Message { get; private set; }

        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        public byte[] Data { get; private set; }

        /// <summary>Header names are kept in lower case.</summary>
        public Dictionary<string, List<string>> Headers { get; private set; }

        public string DataAsText
        {
            get
            {
                if (Data == null)
                {
                    return null;
                }
                if (m_dataAsText == null)
                {
                    m_dataAsText = Encoding.UTF8.GetString(Data);
                }
                return m_dataAsText;
            }
        }

        /// <summary>
        /// The body as a texture: a PNG or JPEG body gives its own size; any other body gives an
        /// 8 x 8 texture, as the engine does for an image it cannot read; the texture keeps the
        /// bytes. No body gives null.
        /// </summary>
        public Texture2D DataAsTexture2D
        {
            get
            {
                if (Data == null || Data.Length == 0)
                {
                    return null;
                }
                if (m_texture == null)
                {
                    int width;
                    int height;
                    if (!ImageSize.TryRead(Data, out width, out height))
                    {
                        width = 8;
                        height = 8;
                    }
                    m_texture = new Texture2D(width, height);
                    m_texture.LoadImage(Data);
                }
                return m_texture;
            }
        }

        /// <summary>The values of a header, or an empty list when the answer has no such header.</summary>
        public List<string> GetHeaderValues(string name)
        {
            List<string> values;
            if (Headers != null && Headers.TryGetValue(name.ToLowerInvariant(), out values))
            {
                return values;
            }
            return new List<string>();
        }

        public string GetFirstHeaderValue(string name)
        {
            List<string> values = GetHeaderValues(name);
            return values.Count > 0 ? values[0] : null;
        }
    }
}
