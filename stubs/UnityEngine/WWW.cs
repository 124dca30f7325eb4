// Stand-in for UnityEngine.WWW (the engine is not available here): real HTTP on a background task and file:// reads,
// which a coroutine can wait on. Only this machine is reached: an address elsewhere goes through the proxy setting
// (HttpClient.DefaultProxy) when that is on this machine, else fails as a device without a route to it would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
    public sealed class WWW : IAwaitable, IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        volatile bool done;
        byte[] data;
        string errorText;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }

        /// <summary>A GET with the given request headers, or a POST when there is postData.</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                Finish(null, "<url> malformed");
            else if (uri.IsFile)
                ReadFile(uri.LocalPath);
            else if (!uri.IsLoopback && !ThroughLocalProxy(uri))
                Finish(null, "Couldn't resolve host '" + uri.Host + "'");
            else
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (postData != null)
                    request.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                Task.Run(() => Send(request));
            }
        }

        void ReadFile(string path)
        {
            try
            {
                Finish(File.ReadAllBytes(path), null);
            }
            catch (Exception)
            {
                Finish(null, "Couldn't open file " + path);
            }
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers)
                        headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers)
                        headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Finish(null, e.GetBaseException().Message);
            }
        }

        void Finish(byte[] bytes, string error)
        {
            data = bytes ?? new byte[0];
            errorText = error;
            done = true;
        }

        public bool isDone { get { return done; } }

        /// <summary>Null when the request succeeded, else what went wrong (for an HTTP error, "404 Not Found").</summary>
        public string error { get { return done ? errorText : null; } }

        public byte[] bytes { get { return done ? data : new byte[0]; } }

        /// <summary>The response's headers with upper-case names, and its status line under "STATUS".</summary>
        public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }

        /// <summary>The picture's size read from the image; null when it is none.</summary>
        public Texture2D texture
        {
            get
            {
                if (!done || errorText != null)
                    return null;
                try
                {
                    ImageInfo? info = ImageInfo.FromStream(new MemoryStream(data));
                    return info == null ? null : new Texture2D(info.Value.Width, info.Value.Height);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public AssetBundle assetBundle { get { return done && errorText == null ? new AssetBundle(data) : null; } }

        /// <summary>Lets the downloaded data go; a bundle or texture already taken keeps its own.</summary>
        public void Dispose()
        {
            data = new byte[0];
        }

        static bool ThroughLocalProxy(Uri uri)
        {
            IWebProxy proxy = HttpClient.DefaultProxy;
            Uri via = proxy.IsBypassed(uri) ? null : proxy.GetProxy(uri);
            return via != null && via.IsLoopback;
        }
    }
}
