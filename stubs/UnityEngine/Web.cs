// Engine stand-in: WWW, WWWForm, Ping and (Experimental.Networking) UnityWebRequest over one shared HttpClient.
// Outside host names listed in EngineHost.Settings.HostMap are rewritten to the mapped local address.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class WebCore
    {
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        internal static string Rewrite(string url)
        {
            var map = EngineHost.Settings != null ? EngineHost.Settings.HostMap : null;
            Uri u;
            if (map == null || url == null || !Uri.TryCreate(url, UriKind.Absolute, out u) || (u.Scheme != "http" && u.Scheme != "https")) return url;
            string to;
            if (!map.TryGetValue(u.Host, out to)) return url;
            string root = to.Contains("://") ? to.TrimEnd('/') : "http://" + to;
            return root + u.PathAndQuery + u.Fragment;
        }

        // A file:// URL or a plain path names a local file.
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string p = url.Substring(5).TrimStart('/');
                if (p.Contains("%")) p = Uri.UnescapeDataString(p);
                return p.Length > 1 && p[1] == ':' ? p : "/" + p;
            }
            return url.Contains("://") ? null : url;
        }

        internal static string StatusError(HttpResponseMessage r)
        {
            return r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase;
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        readonly List<Tuple<string, byte[], string, string>> m_Files = new List<Tuple<string, byte[], string, string>>();
        readonly string m_Boundary = "----StubFormBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Files.Add(Tuple.Create(fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", m_Files.Count > 0 ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                if (m_Files.Count == 0)
                {
                    var sb = new StringBuilder();
                    foreach (var f in m_Fields) sb.Append(sb.Length > 0 ? "&" : "").Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                    return Encoding.UTF8.GetBytes(sb.ToString());
                }
                var ms = new MemoryStream();
                Action<string> w = s => { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                foreach (var f in m_Fields)
                    w("--" + m_Boundary + "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in m_Files)
                {
                    w("--" + m_Boundary + "\r\nContent-Type: " + f.Item4 + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\n\r\n");
                    ms.Write(f.Item2, 0, f.Item2.Length); w("\r\n");
                }
                w("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    public class WWW : IEnumerator, IDisposable
    {
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        long m_Total = -1, m_Read;
        AssetBundle m_Bundle;

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Done ? 1f : m_Total > 0 ? (float)m_Read / m_Total : 0f; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text
        {
            get
            {
                if (!m_Done) return "";
                var b = m_Bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        // Like the engine: a new texture each read; bytes that are no image give an 8x8 placeholder.
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (!m_Done || !t.LoadImage(m_Bytes)) t.Resize(8, 8);
                return t;
            }
        }
        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_Done && error == null) m_Bundle = AssetBundle.FromBytes(m_Bytes);
                return m_Bundle;
            }
        }

        public WWW(string url) { Start(url, null, null); }
        public WWW(string url, WWWForm form) { Start(url, form.data, form.headers); }

        /// <summary>
        /// The hash is ignored and nothing is cached, so each call downloads again; Unity keeps the
        /// bundle in its cache under the version hash and reuses it.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url); }

        public static string EscapeURL(string s) { return System.Web.HttpUtility.UrlEncode(s ?? "", Encoding.UTF8); }

        void Start(string u, byte[] post, Dictionary<string, string> headers)
        {
            url = u;
            Task.Run(async () =>
            {
                try
                {
                    string local = WebCore.LocalPath(u ?? "");
                    if (local != null)
                    {
                        if (!File.Exists(local)) error = "Couldn't open file " + local;
                        else { m_Bytes = File.ReadAllBytes(local); m_Read = m_Bytes.Length; }
                        return;
                    }
                    var req = new HttpRequestMessage(post != null ? HttpMethod.Post : HttpMethod.Get, WebCore.Rewrite(u));
                    if (post != null) req.Content = new ByteArrayContent(post);
                    if (headers != null)
                        foreach (var h in headers)
                            if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                            { req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                    using (var resp = await WebCore.Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
                    {
                        m_Total = resp.Content.Headers.ContentLength ?? -1;
                        var ms = new MemoryStream(); var buf = new byte[16384];
                        using (var s = await resp.Content.ReadAsStreamAsync())
                            for (int n; (n = await s.ReadAsync(buf, 0, buf.Length)) > 0; m_Read += n) ms.Write(buf, 0, n);
                        m_Bytes = ms.ToArray();
                        error = WebCore.StatusError(resp);
                    }
                }
                catch (Exception e) { error = e.InnerException != null ? e.InnerException.Message : e.Message; }
                finally { m_Done = true; }
            });
        }

        /// <summary>
        /// Empty here, so a running download goes on to the end; Unity's Dispose aborts it and
        /// frees its data.
        /// </summary>
        public void Dispose() { }
        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !m_Done; }
        void IEnumerator.Reset() { }
    }

    // Loopback (or host-mapped) addresses answer at once with a small time; no other address is contacted.
    public class Ping
    {
        public bool isDone { get; private set; }
        public int time { get; private set; }

        public Ping(string address)
        {
            time = -1;
            string a = address ?? "";
            var map = EngineHost.Settings != null ? EngineHost.Settings.HostMap : null;
            string mapped;
            if (map != null && map.TryGetValue(a, out mapped)) a = mapped.Contains("://") ? new Uri(mapped).Host : mapped.Split(':')[0];
            IPAddress addr;
            if (a == "localhost" || (IPAddress.TryParse(a, out addr) && IPAddress.IsLoopback(addr))) { isDone = true; time = 1; }
        }
    }
}

namespace UnityEngine.Experimental.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string text { get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); } }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        AsyncOperation m_Op;

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// Starts false here; Unity's default is true, so it sends Expect: 100-continue with
        /// uploads.
        /// </summary>
        public bool useHttpContinue { get; set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        public AsyncOperation Send()
        {
            if (m_Op != null) return m_Op;
            m_Op = new AsyncOperation();
            var op = m_Op;
            Task.Run(async () =>
            {
                try
                {
                    var req = new HttpRequestMessage(new HttpMethod(method ?? "GET"), WebCore.Rewrite(url));
                    req.Headers.ExpectContinue = useHttpContinue;
                    if (uploadHandler != null && uploadHandler.data != null)
                    {
                        req.Content = new ByteArrayContent(uploadHandler.data);
                    }
                    foreach (var h in m_Headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        { req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                    using (var resp = await WebCore.Http.SendAsync(req))
                    {
                        var body = await resp.Content.ReadAsByteArrayAsync();
                        if (downloadHandler != null) downloadHandler.m_Data = body;
                    }
                }
                catch (Exception e) { error = e.InnerException != null ? e.InnerException.Message : e.Message; }
                finally { op.progress = 1f; op.isDone = true; }
            });
            return m_Op;
        }

        /// <summary>
        /// Empty in this stub, so an unfinished request keeps running; Unity's Dispose aborts it
        /// and frees the request.
        /// </summary>
        public void Dispose() { }
    }
}
