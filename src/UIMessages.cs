/*
 * Builds the inbox screen from PrismicManager's current list and replaces all preview entries each
 * time it is enabled; tapping a preview opens it in the shared popup. In the editor and in debug
 * builds, an extra button re-fetches messages and rebuilds the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMessages : MonoBehaviour
{
    public UIMessagePopup messagePopup;
    public GameObject messageContainer;
    public GameObject messagePreviewPrefab;
    public GameObject notificationIcon;
    public List<Texture> senderImages = new List<Texture>();
    [Header("Debug Only")] 
    public GameObject CheckForNewButton;

    private void OnEnable()
    {
        List<ProcessedInboxMessage> inbox = Game.prismicManager.Inbox;
        UpdateInboxMessages(true, inbox);
        Game.mainScreen.TopStrip.SetUISortOrder();
    }
    private void Start()
    {
        notificationIcon.SetActive(false);

        if (Application.isEditor || Debug.isDebugBuild)
        {
            CheckForNewButton.SetActive(true);
           // The rebuild runs as soon as the fetch starts, before its requests finish, so it shows
           // the list as it stood then.
           CheckForNewButton.GetComponent<Button>().onClick.AddListener(() => { Game.prismicManager.CheckForMessages(); UpdateInboxMessages(true, Game.prismicManager.Inbox);});
        }
        else
        {
            CheckForNewButton.SetActive(false);
        }
        
        
    }
    
    /// <summary>
    /// Maps three known sender strings to avatar indices 0 to 2, and unknown senders get index 0;
    /// senderImages must hold at least three textures.
    /// </summary>
    public Texture GetSenderAvatar(string sender)
    {
        if (sender == "Mac")
        {
            return senderImages[0];
        }
        else if(sender == "PHH")
        {
            return senderImages[1];
        }
        else if(sender == "PHL") {
            return senderImages[2];
        }

        return senderImages[0];
    }
    
    
    private void ClearMessages()
    {
        if(messageContainer != null)
        {
            foreach (Transform child in messageContainer.transform)
            {
                // Destroy takes effect at the end of the frame, so the old entries still exist
                // while the new ones are added.
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// The newVersion parameter is not read here; the signature matches the inbox update delegate.
    /// </summary>
    private void UpdateInboxMessages(bool newVersion, List<ProcessedInboxMessage> inbox)
    {
        ClearMessages();
        
        foreach(ProcessedInboxMessage m in inbox)
        {
            GameObject previewObject = Instantiate(messagePreviewPrefab, messageContainer.transform);
            previewObject.GetComponent<UIMessagePreview>().Init(m, messageData =>
            {
                messagePopup.ShowMessage(messageData);
            });
        }
        
    }
}
