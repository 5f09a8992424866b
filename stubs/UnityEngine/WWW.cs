// Stand-in for UnityEngine.WWW, WWWForm and Caching (Unity engine): real HTTP through System.Net.Http. The answer is published
// (isDone flips) at the start of a frame (Engine.Step), so runs stay frame-ordered. Bundles are cached under Application.temporaryCachePath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly List<WWW> s_pending = new List<WWW>();
        Task m_task;
        bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        string m_cacheFile;
        AssetBundle m_bundle;
        readonly Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string url { get; private set; }

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_task = Send(url, postData, headers);
            lock (s_pending) s_pending.Add(this);
        }
        WWW(string url, byte[] cached, bool fromCache) { this.url = url; m_bytes = cached; m_done = true; }

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://")) { m_bytes = File.ReadAllBytes(new Uri(url).LocalPath); return; }
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using (var resp = await s_http.SendAsync(req).ConfigureAwait(false))
                {
                    m_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) m_responseHeaders[h.Key] = string.Join(",", h.Value);
                    m_responseHeaders["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    else if (m_cacheFile != null) { Directory.CreateDirectory(Path.GetDirectoryName(m_cacheFile)); File.WriteAllBytes(m_cacheFile, m_bytes); }
                }
            }
            catch (Exception e) { m_error = e is TaskCanceledException ? "Request timeout" : (e.InnerException ?? e).Message; }
        }

        // Called by Engine.Step before a frame: waits up to maxSeconds of real time for the pending answers, then publishes finished ones
        // (so an answer arrives at the same simulated time however slow the machine is).
        internal static void WaitForAny(float maxSeconds)
        {
            WWW[] pending;
            lock (s_pending) pending = s_pending.ToArray();
            if (pending.Length == 0) return;
            Task.WaitAll(pending.Select(w => w.m_task).ToArray(), (int)(maxSeconds * 1000));
            foreach (var w in pending)
                if (w.m_task.IsCompleted) { w.m_done = true; lock (s_pending) s_pending.Remove(w); }
        }

        public bool isDone { get { return m_done; } }
        /// <summary>
        /// Progress is only 0 or 1 here. Unity's WWW reports intermediate download progress while
        /// the request runs.
        /// </summary>
        public float progress { get { return m_done ? 1f : 0f; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }
        public int size { get { return bytes.Length; } }
        public string text
        {
            get
            {
                var b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (m_done && m_error == null) t.LoadImage(m_bytes);
                return t;
            }
        }
        public AssetBundle assetBundle
        {
            get
            {
                if (m_bundle == null && m_done && m_error == null) m_bundle = AssetBundle.LoadFromMemory(m_bytes);
                return m_bundle;
            }
        }
        /// <summary>
        /// This Dispose does nothing, so the request keeps running and is still published by
        /// WaitForAny. Unity's Dispose aborts a download that is still in progress.
        /// </summary>
        public void Dispose() { }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return LoadFromCacheOrDownload(url, version, 0); }
        /// <summary>
        /// The crc argument is ignored. Unity checks a nonzero CRC against the downloaded bundle
        /// and reports an error on a mismatch.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            var file = Caching.FileFor(url, version);
            if (File.Exists(file)) return new WWW(url, File.ReadAllBytes(file), true);
            return new WWW(url, null, null, file);
        }
        WWW(string url, byte[] postData, Dictionary<string, string> headers, string cacheFile)
        {
            this.url = url;
            m_cacheFile = cacheFile;
            m_task = Send(url, postData, headers);
            lock (s_pending) s_pending.Add(this);
        }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Unlike Unity's WWWForm, this stub has no AddBinaryData or other method that adds to this
        /// list. It stays empty, so headers and data always take the url-encoded branch.
        /// </summary>
        readonly List<Tuple<string, byte[], string, string>> m_files = new List<Tuple<string, byte[], string, string>>();
        /// <summary>
        /// The boundary here is a fixed string. Unity's WWWForm generates a random boundary for
        /// each form.
        /// </summary>
        const string Boundary = "----WWWFormBoundary7d93b2";

        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", m_files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + Boundary } }; }
        }
        public byte[] data
        {
            get
            {
                if (m_files.Count == 0)
                    return Encoding.UTF8.GetBytes(string.Join("&", m_fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in m_fields) W("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in m_files)
                {
                    W("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
                    ms.Write(f.Item2, 0, f.Item2.Length);
                    W("\r\n");
                }
                W("--" + Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    public static class Caching
    {
        internal static string FileFor(string url, int version)
        {
            var hash = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(url)));
            return Path.Combine(Application.temporaryCachePath, "bundles", hash + "_" + version);
        }
        public static bool IsVersionCached(string url, int version) { return File.Exists(FileFor(url, version)); }
    }
}
