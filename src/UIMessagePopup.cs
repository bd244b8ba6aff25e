/*
 * Shows one processed inbox message in a popup and fills each text field that is assigned. The
 * link button appears only when the message has a URL. The header image is loaded asynchronously
 * from the file that PrismicManager saved under persistent storage, and it is shown only after a
 * successful load. Disabling the popup clears its texts and hides the image, so the next message
 * starts blank.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIMessagePopup : MonoBehaviour
{
    public RawImage headerImage;
    public Text title;
    public Text body;
    public GameObject link;
    public Text sender;
    public string senderPrefix = "- ";
    public GameObject MessageContainer;

    private string _ctaUrl;

    
    public void ShowMessage(ProcessedInboxMessage message)
    {
        if (link != null)
        {
            // The link is hidden first so that a previous message's button does not carry over to
            // a message without a URL.
            link.SetActive(false);
        }

        if (title != null)
        {
            title.text = message.title + "\n";
        }
        
        if (body != null)
        {
            body.text = message.body;
        }
        
        if (link != null && message.url != string.Empty)
        {
            _ctaUrl = message.url;
            // Searches inactive children too, since the link is hidden at this point.
            Text linkText = link.GetComponentInChildren<Text>(true);
            linkText.text = message.label;
            link.SetActive(true);
        }
        
        if (sender != null)
        {
            sender.text = senderPrefix + message.sender;
        }
        
        // Activated before the coroutine starts, because Unity cannot start a coroutine on an
        // inactive object.
        gameObject.SetActive(true);

        // get images if we have the assets
        if (headerImage != null && message.headerImageFilename != string.Empty)
        {
            StartCoroutine(loadBgImage(headerImage, "messages", message.headerImageFilename));
        }

    }

    public void OnDisable()
    {
        if (title != null)
        {
            title.text = string.Empty;
        }

        if (body != null)
        {
            body.text = string.Empty;
        }

        if (sender != null)
        {
            sender.text = string.Empty;
        }

        if (headerImage != null)
        {
            headerImage.gameObject.SetActive(false);
        }
        
        // Turning this object itself off keeps it hidden even when only a parent was disabled.
        gameObject.SetActive(false);
    }

    IEnumerator loadBgImage(RawImage targetImage, string fileDirectory, string fileName, System.Action callback = null)
    {
        // LoadImageIntoTexture replaces this size and format with the image's own.
        Texture2D imageTexture = new Texture2D(1024, 1024, TextureFormat.DXT1, false);
        // Matches the path PrismicManager writes to: persistentDataPath, then the messages folder,
        // then the file name.
        string fileLocation = "file://" + Application.persistentDataPath + "/" + fileDirectory + "/" + fileName;

        var www = new WWW(fileLocation);
        yield return www;
        www.LoadImageIntoTexture(imageTexture);

        if (www.error == null)
        {
            targetImage.texture = imageTexture;

            // optimal fit and scale for stretchy background
            RectTransform bgRect = targetImage.GetComponent<RectTransform>();
            // Offsets are reset to zero first, and then the size delta is fixed at 910 by 500.
            if (bgRect != null)
            {
                Vector2 zero = Vector2.zero;
                bgRect.offsetMin = zero;
                bgRect.offsetMax = zero;
                bgRect.localScale = Vector3.one;
                // hard-coded because I have no time for this shit
                bgRect.sizeDelta = new Vector2(910, 500);
            }
       
            if (callback != null)
            {
                callback();
            }
            
            targetImage.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning("Image not found!");
            targetImage.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Opens the URL stored by the most recent ShowMessage call whose message had one.
    /// </summary>
    public void OpenUrl()
    {
        Application.OpenURL(_ctaUrl);
    }
}
