/*
 * Fills one inbox list entry from a processed message and wires its button to pass that message to
 * a callback. The sender avatar comes from the UIMessages component in the scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMessagePreview : MonoBehaviour
{
    public Text title;
    public Text body;
    public RawImage senderImage;
    public GameObject newIcon;

    private ProcessedInboxMessage _message;
    

    public void Init(ProcessedInboxMessage message, Action<ProcessedInboxMessage> onClick)
    {
        bool isNew = false;
        
        _message = message;
        
        if (title != null)
        {
            title.text = _message.title;
        }

        if (body != null)
        {
            body.text = _message.body;
        }

        if (newIcon != null)
        {
            newIcon.SetActive(isNew);
        }

        if (senderImage != null)
        {
            // Requires a UIMessages component somewhere in the scene.
            UIMessages messagesMaster = FindObjectOfType<UIMessages>();
            senderImage.texture = messagesMaster.GetSenderAvatar(_message.sender);
        }
        
        Button buttonComp = GetComponent<Button>();
        

        if (buttonComp != null)
        {
            // Listeners are added and never replaced, so each instance should be initialized once;
            // UIMessages creates new entries on every rebuild.
            buttonComp.onClick.AddListener(() =>
            {
                onClick(_message);
            });
        }
    }
}
