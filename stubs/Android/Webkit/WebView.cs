// Stand-in for Android.Webkit (Mono.Android): a WebView that keeps its address, the JavaScript it was given and its interfaces.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Views;

namespace Android.Webkit
{
    public enum CacheModes
    {
        LoadDefault = -1,
        Normal = 0,
        CacheElseNetwork = 1,
        NoCache = 2,
        CacheOnly = 3,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        string Method { get; }
        bool IsForMainFrame { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool AllowContentAccess { get; set; } = true;
        public bool AllowFileAccess { get; set; } = true;
        public bool BuiltInZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool DomStorageEnabled { get; set; }
        public CacheModes CacheMode { get; set; } = CacheModes.LoadDefault;
        public string DefaultTextEncodingName { get; set; } = "UTF-8";

        /// <summary>
        /// Ignored, whereas on Android this turns zoom support on or off.
        /// </summary>
        public void SetSupportZoom(bool support)
        {
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return false;
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : ViewGroup
    {
        readonly WebSettings _settings = new WebSettings();
        WebViewClient _client;

        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public WebSettings Settings
        {
            get { return _settings; }
        }

        // stand-in: the address loaded, or "data:" and the start of the data given
        public string Url { get; private set; }

        // stand-in: the data given to LoadDataWithBaseURL
        public string Data { get; private set; }

        // stand-in: the scripts given through LoadUrl("javascript:...")
        public IList<string> EvaluatedJavascript { get; } = new List<string>();

        // stand-in: the objects given to AddJavascriptInterface, by name
        public IDictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

        public void AddJavascriptInterface(Java.Lang.Object @object, string name)
        {
            JavascriptInterfaces[name] = @object;
        }

        public void RemoveJavascriptInterface(string name)
        {
            JavascriptInterfaces.Remove(name);
        }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        public void LoadUrl(string url)
        {
            if (url != null && url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                EvaluatedJavascript.Add(url.Substring("javascript:".Length));
                return;
            }
            Url = url;
            Data = null;
            PageLoaded(url);
        }

        /// <summary>
        /// mimeType, encoding and historyUrl are ignored, unlike Android, which uses them to read
        /// the data and as the history entry.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            data = data ?? string.Empty;
            Data = data;
            Url = "data:" + (data.Length > 60 ? data.Substring(0, 60) : data);
            PageLoaded(baseUrl ?? "about:blank");
        }

        /// <summary>
        /// A page given as data is not reloaded here, whereas Android's Reload loads the current
        /// page again whatever its source.
        /// </summary>
        public void Reload()
        {
            if (Data == null && Url != null)
                PageLoaded(Url);
        }

        // The page "loads" on the main looper: OnPageStarted, then OnPageFinished.
        void PageLoaded(string url)
        {
            Phone.Post(() => _client?.OnPageStarted(this, url, null));
            Phone.Post(() => _client?.OnPageFinished(this, url));
        }
    }
}
