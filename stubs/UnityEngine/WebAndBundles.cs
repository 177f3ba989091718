// Stand-in for the Unity engine: WWW (web and file downloads), AssetBundle, Caching, Handheld, Gizmos, Profiler and
// the Android Java bridge, as the game's framework calls them. WWW reads file:// urls and this machine's loopback
// addresses only, and the host names that its host table (WWW.HostTable, as a device's hosts file) points at this
// machine; any other address fails as when the server can't be reached. A request to this machine's server is
// answered before the next frame: the frame waits for it. Nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>A download: started on construction, done when isDone turns true. A coroutine that yields it waits until then.</summary>
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>The error of a request that cannot reach its server (Unity's wording).</summary>
        public const string CannotConnectError = "Cannot connect to destination host";

        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Not a Unity API: host names and the address ("127.0.0.1:port") each stands for on this machine, as a device's
        /// hosts file would point them; the host fills it. A name not in it, and not this machine's, stays unreachable.
        /// </summary>
        public static readonly Dictionary<string, string> HostTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The requests to this machine's server still on their way, and when each was sent.</summary>
        static readonly Dictionary<WWW, DateTime> inFlight = new Dictionary<WWW, DateTime>();
        /// <summary>The requests answered since the last frame began: done from the next one on.</summary>
        static readonly List<WWW> answered = new List<WWW>();

        readonly object gate = new object();
        readonly string requestUrl;
        bool done;
        string errorText;
        byte[] data = new byte[0];
        Dictionary<string, string> headers = new Dictionary<string, string>();
        AssetBundle bundle;
        Texture2D tex;
        bool disposed;
        Action onDone;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            requestUrl = url ?? string.Empty;
            Start(postData, headers);
        }

        public override bool keepWaiting { get { return !isDone; } }
        public string url { get { return requestUrl; } }
        public bool isDone { get { lock (gate) return done; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public int bytesDownloaded { get { lock (gate) return done ? data.Length : 0; } }
        /// <summary>Null on success; else the reason ("404 Not Found", "Cannot connect to destination host", ...).</summary>
        public string error { get { lock (gate) return done ? errorText : null; } }
        public byte[] bytes { get { lock (gate) return done ? data : new byte[0]; } }
        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public Dictionary<string, string> responseHeaders { get { lock (gate) return done ? headers : new Dictionary<string, string>(); } }

        /// <summary>The downloaded bytes as an asset bundle (a zip archive's files become its assets).</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || !string.IsNullOrEmpty(error)) return null;
                if (bundle == null) bundle = AssetBundle.FromBytes(Path.GetFileNameWithoutExtension(SafePath(requestUrl)), bytes);
                return bundle;
            }
        }

        public Texture2D texture
        {
            get
            {
                if (tex == null)
                {
                    tex = new Texture2D(2, 2);
                    if (isDone && string.IsNullOrEmpty(error)) tex.LoadImage(bytes);
                }
                return tex;
            }
        }

        public void Dispose()
        {
            disposed = true;
        }

        /// <summary>Like new WWW(url); a successful download marks that url and version as cached.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            WWW www = new WWW(url);
            www.WhenDone(() => { if (string.IsNullOrEmpty(www.errorText)) Caching.MarkCached(url, version); });
            return www;
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            return LoadFromCacheOrDownload(url, version);
        }

        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        /// <summary>Url-encodes as Unity does: spaces become '+', other reserved bytes %xx.</summary>
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return string.Empty;
            return WebUtility.UrlEncode(s);
        }

        public static string UnEscapeURL(string s)
        {
            return s == null ? null : WebUtility.UrlDecode(s);
        }

        void WhenDone(Action action)
        {
            bool runNow;
            lock (gate)
            {
                runNow = done;
                if (!runNow) onDone += action;
            }
            if (runNow) action();
        }

        /// <summary>Keeps the answer; the request is done from the next frame on, as the engine's main loop shows it.</summary>
        void Finish(byte[] body, string err, Dictionary<string, string> responseHeaders)
        {
            lock (gate)
            {
                data = body ?? new byte[0];
                errorText = err;
                headers = responseHeaders ?? new Dictionary<string, string>();
            }
            lock (inFlight)
            {
                answered.Add(this);
                if (inFlight.Remove(this)) Monitor.PulseAll(inFlight);
            }
        }

        void Publish()
        {
            Action callback;
            lock (gate)
            {
                done = true;
                callback = onDone;
                onDone = null;
            }
            if (callback != null) callback();
        }

        /// <summary>
        /// Waits until the requests to this machine's server have their answers (its server answers at once, whatever the
        /// frames' pace), or until each has been on its way that many seconds, then makes the answered requests done. The
        /// engine calls it before each frame: a request is never done in the middle of the frame that sent it.
        /// </summary>
        internal static void AwaitAnswers(double seconds)
        {
            WWW[] ready;
            lock (inFlight)
            {
                while (true)
                {
                    DateTime now = DateTime.UtcNow;
                    double wait = inFlight.Values.Select(sent => seconds - (now - sent).TotalSeconds).DefaultIfEmpty(0).Max();
                    if (wait <= 0) break;
                    Monitor.Wait(inFlight, TimeSpan.FromSeconds(wait));
                }
                ready = answered.ToArray();
                answered.Clear();
            }
            foreach (WWW www in ready) www.Publish();
        }

        static string SafePath(string url)
        {
            try { return new Uri(url).AbsolutePath; } catch (UriFormatException) { return url; }
        }

        void Start(byte[] postData, Dictionary<string, string> requestHeaders)
        {
            Uri uri;
            if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out uri))
            {
                if (File.Exists(requestUrl)) { ReadFile(requestUrl); return; }
                Finish(null, "Malformed URL", null);
                return;
            }
            if (uri.IsFile)
            {
                ReadFile(uri.LocalPath);
                return;
            }
            string address;
            HostTable.TryGetValue(uri.Host, out address);
            if (address != null)
            {
                var local = new Uri(uri.Scheme + "://" + address);
                uri = new UriBuilder(uri) { Host = local.Host, Port = local.Port }.Uri;
            }
            if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && IsLoopback(uri))
            {
                SendHttp(uri, postData, requestHeaders);
                return;
            }
            // Only this machine is reachable: everything else fails as an unreachable server.
            Debug.LogWarning("WWW: no connection to " + uri.Host + " (only file:// and this machine's addresses and host table are reachable)");
            Finish(null, CannotConnectError, null);
        }

        static bool IsLoopback(Uri uri)
        {
            if (uri.IsLoopback) return true;
            IPAddress address;
            return IPAddress.TryParse(uri.Host.Trim('[', ']'), out address) && IPAddress.IsLoopback(address);
        }

        void ReadFile(string path)
        {
            try
            {
                byte[] body = File.ReadAllBytes(path);
                Finish(body, null, new Dictionary<string, string>());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Finish(null, "Couldn't open file " + path, null);
            }
        }

        void SendHttp(Uri uri, byte[] postData, Dictionary<string, string> requestHeaders)
        {
            var message = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
            if (postData != null) message.Content = new ByteArrayContent(postData);
            if (requestHeaders != null)
            {
                foreach (KeyValuePair<string, string> h in requestHeaders)
                {
                    string name = h.Key.ToLowerInvariant();
                    if (name == "host" || name == "connection" || name == "content-length") continue;
                    if (name.StartsWith("content-"))
                    {
                        if (message.Content != null) message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        continue;
                    }
                    message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            lock (inFlight) inFlight.Add(this, DateTime.UtcNow);
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        var responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        string status = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
                        responseHeaders["STATUS"] = status;
                        foreach (var h in response.Headers.Concat(response.Content.Headers))
                            responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        string err = response.IsSuccessStatusCode ? null : string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                        Finish(body, err, responseHeaders);
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is IOException)
                {
                    Finish(null, CannotConnectError, null);
                }
            });
        }
    }

    /// <summary>Which downloaded bundles (url and version) are kept.</summary>
    public static partial class Caching
    {
        static readonly HashSet<string> cached = new HashSet<string>();

        static string Key(string url, int version) { return version + "|" + url; }

        internal static void MarkCached(string url, int version)
        {
            lock (cached) cached.Add(Key(url, version));
        }

        public static bool IsVersionCached(string url, int version)
        {
            lock (cached) return cached.Contains(Key(url, version));
        }

        public static bool ready { get { return true; } }

        public static bool CleanCache()
        {
            lock (cached) cached.Clear();
            return true;
        }
    }

    /// <summary>A set of named assets, loaded from a download.</summary>
    public partial class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        bool unloaded;

        public bool isStreamedSceneAssetBundle { get; internal set; }

        /// <summary>A zip archive's files become TextAssets (images Texture2Ds) named by their paths; other bytes hold nothing.</summary>
        internal static AssetBundle FromBytes(string name, byte[] bytes)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = name ?? string.Empty;
            if (bytes == null || bytes.Length < 4 || bytes[0] != 'P' || bytes[1] != 'K') return bundle;
            try
            {
                using (var archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (string.IsNullOrEmpty(entry.Name)) continue;
                        byte[] content;
                        using (Stream s = entry.Open())
                        using (var ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            content = ms.ToArray();
                        }
                        string ext = Path.GetExtension(entry.Name).ToLowerInvariant();
                        Object asset;
                        if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                        {
                            var t = new Texture2D(2, 2);
                            t.LoadImage(content);
                            asset = t;
                        }
                        else
                        {
                            asset = new TextAsset(content);
                        }
                        asset.name = Path.GetFileNameWithoutExtension(entry.Name);
                        bundle.assets[entry.FullName] = asset;
                        if (ext == ".unity") bundle.isStreamedSceneAssetBundle = true;
                    }
                }
            }
            catch (InvalidDataException)
            {
            }
            return bundle;
        }

        Object Find(string assetName, Type type)
        {
            if (unloaded || assetName == null) return null;
            Object found;
            if (!assets.TryGetValue(assetName, out found))
            {
                // Assets are also found by file name, with or without extension.
                found = assets.Where(kv => string.Equals(Path.GetFileName(kv.Key), assetName, StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(Path.GetFileNameWithoutExtension(kv.Key), assetName, StringComparison.OrdinalIgnoreCase))
                              .Select(kv => kv.Value).FirstOrDefault();
            }
            return found != null && type.IsInstanceOfType(found) ? found : null;
        }

        public bool Contains(string assetName) { return Find(assetName, typeof(Object)) != null; }
        public string[] GetAllAssetNames() { return unloaded ? new string[0] : assets.Keys.ToArray(); }
        public Object LoadAsset(string assetName) { return Find(assetName, typeof(Object)); }
        public Object LoadAsset(string assetName, Type type) { return Find(assetName, type); }
        public T LoadAsset<T>(string assetName) where T : Object { return (T)Find(assetName, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync<T>(string assetName) where T : Object { return new AssetBundleRequest(Find(assetName, typeof(T))); }
        public AssetBundleRequest LoadAssetAsync(string assetName, Type type) { return new AssetBundleRequest(Find(assetName, type)); }
        public Object[] LoadAllAssets() { return unloaded ? new Object[0] : assets.Values.ToArray(); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in assets.Values) Object.DestroyImmediate(asset);
            }
            assets.Clear();
        }
    }

    public partial class AssetBundleRequest : AsyncOperation
    {
        readonly Object loaded;
        internal AssetBundleRequest(Object loaded) { this.loaded = loaded; isDone = true; }
        public Object asset { get { return loaded; } }
    }

    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

    /// <summary>Phone-only features: on this desktop no movie is played.</summary>
    public static partial class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie (not played on this device): " + path);
            return false;
        }

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            return PlayFullScreenMovie(path, bgColor, controlMode);
        }

        public static void Vibrate() { }
    }

    /// <summary>Editor scene-view drawing: keeps the colour, draws nothing.</summary>
    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    public partial class Canvas
    {
        /// <summary>The order in which the canvas is drawn among the others: by its sorting order.</summary>
        public int renderOrder { get { return sortingOrder; } }
    }

    public static partial class Profiler
    {
        public static int maxNumberOfSamplesPerFrame { get; set; }
        public static bool enabled { get; set; }
    }

    /// <summary>The Android Java bridge: there is no Java VM on this desktop, so it throws as off-device.</summary>
    public partial class AndroidJavaObject : IDisposable
    {
        protected readonly string javaClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            javaClassName = className;
            throw NotOnAndroid(className);
        }

        internal static Exception NotOnAndroid(string className)
        {
            return new InvalidOperationException("AndroidJavaObject is only available on Android (" + className + ")");
        }

        public void Call(string methodName, params object[] args) { throw NotOnAndroid(javaClassName); }
        public T Call<T>(string methodName, params object[] args) { throw NotOnAndroid(javaClassName); }
        public void CallStatic(string methodName, params object[] args) { throw NotOnAndroid(javaClassName); }
        public T CallStatic<T>(string methodName, params object[] args) { throw NotOnAndroid(javaClassName); }
        public T Get<T>(string fieldName) { throw NotOnAndroid(javaClassName); }
        public T GetStatic<T>(string fieldName) { throw NotOnAndroid(javaClassName); }
        public void Dispose() { }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
