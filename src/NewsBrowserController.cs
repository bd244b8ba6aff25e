/*
 * Loads a news page into a web view laid over a given RectTransform while this component is
 * enabled, and destroys the view when it is disabled. The view is shown only after its page
 * finishes loading.
 */
using UnityEngine;

public class NewsBrowserController : MonoBehaviour
{
    public RectTransform rectReference;
    private UniWebView webView;

    [SerializeField]
    private string baseDomainProd = "https://news.example";
    [SerializeField]
    private string baseDomainDev = "https://news-dev.example";
    [SerializeField]
    private string allNewsPath = "/ingamenews";
    [SerializeField]
    private string androidNewsPath = "/ingamenews-android";
    [SerializeField]
    private string iphoneNewsPath = "/ingamenews-iphone";

    void OnEnable()
    {
        // Created once and reused until OnDisable clears it; the page-finished handler is attached
        // only at creation, so it is never added twice.
        if (webView == null)
        {
            GameObject webObject = new GameObject("UniWebView");
            webView = webObject.AddComponent<UniWebView>();
            webView.OnPageFinished += ShowWebView;
        }

        string uri = ConstructUri();

        if (rectReference != null && uri != null) 
        {
            webView.ReferenceRectTransform = rectReference;
            webView.Load(uri, false);
        }
    }

    void OnDisable()
    {
        Destroy(webView);
        webView = null;
    }

    void ShowWebView(UniWebView view, int statusCode, string url)
    {
        view.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
    }

    private string ConstructUri()
    {
        // All five fields are null-checked, but the address returned is built from just the
        // production domain and the Android path.
        if (this.baseDomainDev == null || this.baseDomainProd == null || this.allNewsPath == null || this.androidNewsPath == null || this.iphoneNewsPath == null)
        {
            Debug.LogWarning("Warning! News browser is missing fields and can't construct a uri!");
            return null;
        }

        return baseDomainProd + androidNewsPath;
    }
}
