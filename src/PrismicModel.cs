/*
 * Mirrors the JSON of Prismic API responses in serializable classes for JsonUtility. It also
 * converts one raw message into the flat ProcessedInboxMessage that the inbox UI shows. Rich-text
 * fields arrive as arrays of blocks whose texts are concatenated.
 */
using System;
using UnityEngine;

[Serializable]
public class InboxMessages 
{
    /// <summary>
    /// Filled from the results array of the document search response.
    /// </summary>
    public InboxMessage[] results;
}

[Serializable]
public class InboxMessage
{
    public string id;
    public string lang;
    public string first_publication_date;
    public string last_publication_date;
    public InboxMessageData data;
}

[Serializable]
public class InboxMessageData
{
   public string target;
   public string sender;
   /// <summary>
   /// Rich-text fields are arrays of blocks, each with a type and a text.
   /// </summary>
   public MessageTextData[] title;
   public MessageTextData[] body;
   public MessageTextData cta_url;
   public MessageTextData[] cta_label;
   public MessageImageData header_image;
}

[Serializable]
public class MessageTextData
{
    public string type;
    public string text;
    public string url;
}

[Serializable]
public class MessageImageData
{
    public string url;
}

[Serializable]
public class ProcessedInboxMessage
{
    public bool isLive;
    public bool isNew;
    public string title = string.Empty;
    public string body = string.Empty;
    public string url = string.Empty;
    public string label = string.Empty;
    public string sender = string.Empty;
    public string headerImageFilename = string.Empty;
    public DateTime created;
    public DateTime updated;
    
    /// <summary>
    /// Builds display strings: the title and the label are made by joining block texts, and the
    /// body by joining non-image blocks.
    /// </summary>
    public ProcessedInboxMessage(InboxMessage message)
    {
        isNew = false;
        
        // dates
        created = DateTime.Parse(message.first_publication_date);
        // Both dates are parsed with the current culture, and a malformed string throws a
        // FormatException.
        updated = DateTime.Parse(message.last_publication_date);
        
        // is it live?
        if(message.data.target == "production" || Debug.isDebugBuild || Application.isEditor)
        {
            // Messages not targeted at production still count as live in debug builds and in the
            // editor.
            isLive = true;
        }

        // EXPLICITLY need a url
        if (message.data.cta_url != null)
        {
            // is there a url?

            if (message.data.cta_url.url != null && message.data.cta_url.url != null)
            {
                // Without a cta_url, url and label stay empty, and the popup then keeps its link
                // hidden.
                url = message.data.cta_url.url;
            }

            // is there a label?
            if (message.data.cta_label != null && message.data.cta_label.Length > 0)
            {
                // Label blocks are joined with no separator.
                foreach (MessageTextData labelData in message.data.cta_label)
                {
                    label += labelData.text;
                }
            }
        }
        

        
        // title
        foreach(MessageTextData titleData in message.data.title)
        {
            title += titleData.text;
        }
        
        // body
        foreach(MessageTextData bodyData in message.data.body)
        {
            if(bodyData.type != "image")
            {
                // Each block is followed by a blank line; for example, blocks A and B give
                // "A\n\nB\n\n" with a trailing gap.
                body += bodyData.text + "\n\n";
            }
        }

        // sender
        sender = message.data.sender;
        // Header image file name
        headerImageFilename = message.id + "_headerImage.png";
    }
}
