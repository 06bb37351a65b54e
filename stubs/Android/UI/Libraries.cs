// Stands in for the libraries and platform views the app's screens call, members they call only
// (SignaturePad's pad is in SignaturePad.cs): Plugin.Media's options and photo file (its camera is
// in Aplicaciones.cs), Xamarin.Essentials' permissions (granted, as the manifest asks), the MuPDF and
// AndroidPdfViewer viewers, Android.Webkit's WebView (keeps its URL or the text of the page it was
// given), TabActivity, the download manager, and Android.Hardware's camera (it cannot be opened).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Medium = 1, MaxWidthHeight = 5 }
    public enum CameraDevice { Rear = 0 }

    public partial class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public int CustomPhotoSize { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public partial class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public System.IO.Stream GetStream() => System.IO.File.OpenRead(Path);
        public void Dispose() { }
    }

    public partial interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Granted = 3 }

    public static partial class Permissions
    {
        public abstract partial class BasePermission { }
        public partial class Camera : BasePermission { }

        /// <summary>The permissions the manifest asks for are granted on this device.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }
}

namespace Com.Artifex.Mupdf.Viewer
{
    /// <summary>The PDF viewer: shows which document it opened.</summary>
    public partial class DocumentActivity : Android.App.Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            var t = new TextView(this) { Text = "PDF: " + (Intent?.Data?.ToString() ?? "") };
            SetContentView(t);
        }
    }
}

namespace Com.Github.Barteksc.Pdfviewer
{
    public partial class PDFView : RelativeLayout
    {
        public PDFView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void Recycle() { }

        public Configurator FromBytes(byte[] bytes) => new Configurator();

        public partial class Configurator : Java.Lang.Object
        {
            internal Configurator() { }
            public Configurator DefaultPage(int page) => this;
            public Configurator EnableAnnotationRendering(bool enable) => this;
            public Configurator Spacing(int spacing) => this;
            public void Load() { }
        }
    }
}

namespace Android.Webkit
{
    public partial class WebViewClient : Java.Lang.Object { }

    public partial class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    public partial class WebSettings : Java.Lang.Object
    {
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android)";
        public bool AllowFileAccess { get; set; }
        public bool SavePassword { get; set; }
        public bool DatabaseEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool LoadsImagesAutomatically { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public void SetSupportMultipleWindows(bool support) { }
        public void SetAppCacheEnabled(bool flag) { }
        public void SetAppCachePath(string path) { }
        public void SetAppCacheMaxSize(long size) { }
        public void SetSupportZoom(bool support) { }
    }

    public partial class DownloadEventArgs : EventArgs
    {
        public string Url { get; set; }
        public string UserAgent { get; set; }
        public string Mimetype { get; set; }
    }

    /// <summary>A web page on the device: it keeps the URL it was told to load (nothing is fetched)
    /// or the page it was given, whose text (without its markup) the device shows.</summary>
    public partial class WebView : AbsoluteLayout
    {
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        /// <summary>The text of the page given by LoadData, for the device's screen (null after LoadUrl).</summary>
        public string Texto { get; private set; }
        public event EventHandler<DownloadEventArgs> Download;
        public void SetWebViewClient(WebViewClient client) { }
        public void SetWebChromeClient(WebChromeClient client) { }
        public void LoadUrl(string url) { Url = url; Texto = null; }
        public void LoadData(string data, string mimeType, string encoding)
        {
            Url = "data:" + mimeType;
            Texto = mimeType != null && mimeType.Contains("html") ? SinMarcas(data) : data ?? "";
        }

        /// <summary>The page's text: scripts and styles dropped, block ends as line breaks, tags removed.</summary>
        static string SinMarcas(string html)
        {
            var o = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline;
            string t = System.Text.RegularExpressions.Regex.Replace(html ?? "", "<(script|style|head)\\b.*?</\\1\\s*>", "", o);
            t = System.Text.RegularExpressions.Regex.Replace(t, "<br\\s*/?>|</(p|div|h[1-6]|li|tr|table|ul|ol)\\s*>|<li\\b[^>]*>", "\n", o);
            t = System.Text.RegularExpressions.Regex.Replace(t, "<[^>]*>", "", o);
            t = System.Net.WebUtility.HtmlDecode(t);
            var lineas = t.Split('\n').Select(l => System.Text.RegularExpressions.Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0);
            return string.Join("\n", lineas);
        }
        public void Reload() { }

        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }
        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) { }
    }

    public partial class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        public string GetCookie(string url) => null;
    }
}

namespace Android.App
{
    public partial class ActivityGroup : Activity
    {
    }

    public partial class TabActivity : ActivityGroup
    {
    }

    public partial class DownloadManager : Java.Lang.Object
    {
        /// <summary>Downloads are listed on the device (nothing is fetched here).</summary>
        public long Enqueue(Request request) { lock (Phone.Toasts) Phone.Toasts.Add("(download: " + request.Uri + ")"); return 0; }

        public partial class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) { Uri = uri; }
            public Android.Net.Uri Uri { get; }
            public Request SetMimeType(string mimeType) => this;
            public Request AddRequestHeader(string header, string value) => this;
            public Request SetDescription(string description) => this;
            public Request SetTitle(string title) => this;
            public void AllowScanningByMediaScanner() { }
            public Request SetDestinationInExternalPublicDir(string dirType, string subPath) => this;
        }
    }
}

namespace Android.Widget
{
    public partial class TabHost : FrameLayout
    {
        public TabHost(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public partial class TabSpec : Java.Lang.Object
        {
        }
    }
}

namespace Android.Hardware
{
    /// <summary>The camera for direct use: the device's camera is reached only through its camera
    /// app (Android.StandIn.Phone), so Open fails as when another app holds the camera.</summary>
    public partial class Camera : Java.Lang.Object
    {
        public static Camera Open() => throw new Java.Lang.Exception("Fail to connect to camera service");
        public partial interface IPictureCallback { }
        public partial interface IShutterCallback { }
    }
}
