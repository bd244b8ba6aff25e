// Stand-in for the UniWebView plugin: Load finds a page on this machine (a file path or file:// URL)
// and, when the file is there, reports OnPageFinished with status 200; a page elsewhere cannot be
// reached from here, so it is logged and never finishes. Show marks the view shown. (The plugin's
// two enums stay in the scripts, so Show takes the edge as a System.Enum.)
using System;
using System.IO;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);

    public event PageFinishedDelegate OnPageFinished;

    public RectTransform ReferenceRectTransform { get; set; }

    string _url;
    bool _shown;

    public void Load(string url, bool skipEncoding = false)
    {
        _url = url;
        string path = LocalPath(url);
        if (path == null || !File.Exists(path))
        {
            Debug.Log("[WebView] cannot reach " + url);
            return;
        }
        Debug.Log("[WebView] loaded " + url);
        var handler = OnPageFinished;
        if (handler != null) handler(this, 200, url);
    }

    public bool Show(bool fade = false, Enum edge = null, float duration = 0.4f, Action completionHandler = null)
    {
        _shown = true;
        Debug.Log("[WebView] shown " + _url);
        if (completionHandler != null) completionHandler();
        return true;
    }

    static string LocalPath(string url)
    {
        if (string.IsNullOrEmpty(url)) return null;
        Uri uri;
        if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            return uri.IsFile ? uri.LocalPath : null;
        return url;
    }
}
