// Stand-in for Unity's WWW/WWWForm: real HTTP through HttpClient (honouring http_proxy); the status line
// is the response header "STATUS"; no headers when nothing answered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly ConcurrentDictionary<string, HttpClient> clients = new ConcurrentDictionary<string, HttpClient>();
        readonly Task<(Dictionary<string, string> headers, byte[] body, string error)> task;

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            task = Send(url, postData, headers ?? new Dictionary<string, string>());
        }
        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public Dictionary<string, string> responseHeaders => task.Result.headers;
        public byte[] bytes => task.Result.body;
        public string text => Encoding.UTF8.GetString(bytes);
        public string error => task.Result.error;
        public static string EscapeURL(string s) => HttpUtility.UrlEncode(s, Encoding.UTF8);

        static HttpClient Client()
        {
            var proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY") ?? "";
            // Requests here fail after 30 seconds with the exception's message in error; Unity's
            // WWW sets no such time limit.
            return clients.GetOrAdd(proxy, p => new HttpClient(p == "" ? new HttpClientHandler { UseProxy = false }
                : new HttpClientHandler { Proxy = new WebProxy(p), UseProxy = true }) { Timeout = TimeSpan.FromSeconds(30) });
        }
        static async Task<(Dictionary<string, string>, byte[], string)> Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                foreach (var h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var res = await Client().SendAsync(req).ConfigureAwait(false);
                var body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var status = $"HTTP/{res.Version.Major}.{res.Version.Minor} {(int)res.StatusCode} {res.ReasonPhrase}";
                var hs = new Dictionary<string, string> { ["STATUS"] = status };
                foreach (var h in res.Headers.Concat(res.Content.Headers)) hs[h.Key] = string.Join(", ", h.Value);
                return (hs, body, res.IsSuccessStatusCode ? null : $"{(int)res.StatusCode} {res.ReasonPhrase}");
            }
            catch (Exception e) { return (new Dictionary<string, string>(), new byte[0], e.GetBaseException().Message); }
        }
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string fieldName, string value) => fields.Add(WWW.EscapeURL(fieldName) + "=" + WWW.EscapeURL(value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }
}
