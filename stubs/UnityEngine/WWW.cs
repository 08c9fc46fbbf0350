// Stand-in for the Unity engine's web requests (WWW, WWWForm): real HTTP through .NET, finished in
// the background; coroutines wait on it until isDone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed partial class WWW : IDisposable, IEngineWait
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly string m_url;
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Texture2D m_texture;

        public WWW(string url) : this(url, null, (Hashtable)null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, (Hashtable)null) { }
        public WWW(string url, byte[] postData, Hashtable headers)
        {
            m_url = url;
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (DictionaryEntry h in headers)
                {
                    string key = h.Key.ToString(), value = Convert.ToString(h.Value);
                    if (!request.Headers.TryAddWithoutValidation(key, value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(key);
                        request.Content.Headers.TryAddWithoutValidation(key, value);
                    }
                }
            }
            Task.Run(() => Send(request));
        }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, ToHashtable(headers)) { }

        static Hashtable ToHashtable(Dictionary<string, string> headers)
        {
            if (headers == null) return null;
            var table = new Hashtable();
            foreach (var pair in headers) table[pair.Key] = pair.Value;
            return table;
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await s_client.SendAsync(request))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_done = true;
        }

        public string url { get { return m_url; } }
        public bool isDone { get { return m_done; } }
        /// <summary>
        /// Only 0 or 1 here; Unity reports the download's fraction as it proceeds.
        /// </summary>
        public float progress { get { return m_done ? 1f : 0f; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }
        public string text { get { return m_done ? Encoding.UTF8.GetString(m_bytes) : ""; } }
        /// <summary>A blank texture named after the address; images are not decoded.</summary>
        public Texture2D texture
        {
            get
            {
                if (m_texture == null) m_texture = new Texture2D { name = m_url };
                return m_texture;
            }
        }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
        /// <summary>
        /// Does nothing here, so the request runs on; Unity's Dispose aborts a download in
        /// progress.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class WWWForm
    {
        readonly StringBuilder m_data = new StringBuilder();
        public Hashtable headers = new Hashtable();

        public void AddField(string fieldName, string value)
        {
            if (m_data.Length > 0) m_data.Append('&');
            m_data.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data { get { return Encoding.UTF8.GetBytes(m_data.ToString()); } }
    }
}
