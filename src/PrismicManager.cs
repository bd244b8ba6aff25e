/*
 * Fetches inbox messages from a Prismic content repository and exposes them as a sorted list.
 * CheckForMessages chains two requests. First the API root is fetched to read the master ref. Then
 * a document search by that ref returns the messages, which are converted, filtered to live ones
 * and sorted newest first. Header images are downloaded to persistent storage in the background as
 * messages are processed. When the list is ready, subscribers to the static OnInboxUpdate learn
 * whether the ref differs from the one stored in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PrismicManager : MonoBehaviour
{
   [Header("Prismic Settings")]
   public string protocol;
   public string repoUrl;
   public string apiVersion;
   public string repoName;
   public string accessToken;

   /// <summary>
   /// Built in Start by joining protocol, repoUrl and apiVersion; CheckForMessages needs it to be
   /// set first.
   /// </summary>
   private string _endpoint;

   [Header("Refs")] 
   [SerializeField]
   private string _masterRef;
   
   [SerializeField] 
   private ApiRoot _root;
   
   [Header("Content")]
   [SerializeField] 
   private InboxMessages _inboxUnprocessed;
   [SerializeField] 
   private List<ProcessedInboxMessage> _inbox = new List<ProcessedInboxMessage>();
   /// <summary>
   /// Each successful query assigns a new list, so references taken earlier keep the previous
   /// contents.
   /// </summary>
   public List<ProcessedInboxMessage> Inbox
   {
      get { return _inbox; }
   }
   
   public delegate void InboxUpdateDelegate(bool newVersion, List<ProcessedInboxMessage> inbox);
   /// <summary>
   /// Static, so every subscriber hears updates from any manager instance.
   /// </summary>
   public static InboxUpdateDelegate OnInboxUpdate;
   
   
   private void Start()
   {
       if (protocol != null || repoName != null || apiVersion != null)
       {
           _endpoint = protocol + repoUrl + apiVersion; 
       }
       else
       { 
           Debug.LogWarning("Required API options missing");
       }
   }
   
   public void CheckForMessages()
   {
       GetRefs(_endpoint, result =>
       {
           // The ref key is renamed before parsing so that it fills the refValue field.
           var preparedFile = PrepareResult(result);
           JsonUtility.FromJsonOverwrite(preparedFile, _root);
                  
           // get current ref
           _masterRef = _root.refs[0].refValue;
           
           // Checked before the query, so the flag reflects the ref and not whether the messages
           // themselves differ.
           bool newVersion = CheckInboxVersion(_masterRef);

           // query for messages by type
           string predicate = "[[:d = any(document.type, [\"message\"])]]";
           string orderBy = "[document.last_publication_date]";

           // The nesting enforces the order of the requests, because the query needs the ref from
           // the first response.
           Query(_endpoint, _masterRef, predicate, orderBy, messages =>
           {
               JsonUtility.FromJsonOverwrite(messages, _inboxUnprocessed);
               _inbox = ProcessInboxMessages(_inboxUnprocessed);
               if (OnInboxUpdate != null)
               {
                   OnInboxUpdate(newVersion, _inbox);
               }
           });
       });
   }

   /// <summary>
   /// Returns true on first run or when the stored ref differs. A changed ref is saved and reported
   /// only while OnInboxUpdate has a subscriber; with no listeners it is left unsaved and still
   /// counts as new on a later check.
   /// </summary>
   private bool CheckInboxVersion(string version)
   {
       if (PlayerPrefs.HasKey("InboxVersion"))
       {
           // is it new?
           if (PlayerPrefs.GetString("InboxVersion") != version && OnInboxUpdate != null)
           {
               PlayerPrefs.SetString("InboxVersion", version);
               return true;
           }
           else
           {
               return false;
           }
       }
       else
       {
           PlayerPrefs.SetString("InboxVersion", version);
           return true;
       }
   }
   private List<ProcessedInboxMessage> ProcessInboxMessages(InboxMessages messages)
   {
       List<ProcessedInboxMessage> inboxRawMessages = new List<ProcessedInboxMessage>();

       // An empty results array yields an empty list.
       if (messages.results.Length > 0)
       {
           // process these things
           foreach (InboxMessage m in messages.results)
           {
               ProcessedInboxMessage newMessage = new ProcessedInboxMessage(m);

               string imageUrl = m.data.header_image.url;
               if (imageUrl != null)
               {
                   // Downloads run as separate coroutines that are not awaited, so images may
                   // arrive after the list is published.
                   StartCoroutine(GetImage(imageUrl, "/messages/", newMessage.headerImageFilename));
               }

               if (newMessage.isLive)
               {
                   inboxRawMessages.Add(newMessage);
               }
           }
       }
       
       // sort
       List<ProcessedInboxMessage> sorted = inboxRawMessages.OrderByDescending(message => message.created).ToList();
       
       return sorted;
   }
   
   /// <summary>
   /// Plain text replacement of every quoted ref token, including any inside content; for example
   /// "ref":"abc" becomes "refValue":"abc".
   /// </summary>
   private string PrepareResult(string result)
   {
       // prismic sends us ref: but Unity doesn't like that so we have to do a little jiggery-pokery
       return result.Replace("\"ref\"", "\"refValue\"");
   }
   
   WWW GetRefs(string url, Action<string> callback = null)
   {
       WWW www = new WWW(url);
       StartCoroutine(Request(www,callback));
       return www;
   }

   WWW Query(string urlBase, string reference, string predicate = "", string orderBy = "", Action<string> callback = null)
   {
       string token = (Debug.isDebugBuild) ? accessToken : string.Empty;

       // An empty predicate adds no q parameter; otherwise the predicate is URL-escaped.
       string q = (predicate != string.Empty) ? "&q=" + WWW.EscapeURL(predicate) : string.Empty;
       string orderings = (orderBy != string.Empty) ? "&orderings=" + WWW.EscapeURL(orderBy) : string.Empty;
       string url = urlBase + "/documents/search?ref=" + WWW.EscapeURL(reference) + q;

       WWW www = new WWW(url);
       StartCoroutine(Request(www, callback));
       return www;
   }
   
   /// <summary>
   /// Waits for the request. The callback runs only on success, and errors are only logged, so a
   /// failed step ends the chain without further callbacks.
   /// </summary>
   System.Collections.IEnumerator Request(WWW www, Action<string> callback = null)
   {
       yield return www;
        
       // check for errors
       if (www.error == null)
       {
           var results = www.text;

           if (callback != null)
           {
               callback(results);
           }
       } else {
           Debug.Log("Request ERROR!: " + www.url + " == " + www.error);
       }
   }
   
   /// <summary>
   /// Creates the target folder if needed, then writes the downloaded bytes under the given file
   /// name; File.WriteAllBytes overwrites any earlier copy.
   /// </summary>
   IEnumerator GetImage(string url, string assetDir, string fileName, Action<Sprite> callback = null)
   {
       string messageImageDir = Application.persistentDataPath + assetDir;
       
       if (!Directory.Exists(messageImageDir))
       {
           //if directory does not exists then create it
           Directory.CreateDirectory(messageImageDir);
       }
                   
       WWW www = new WWW(url);
       yield return www;

       File.WriteAllBytes(messageImageDir + fileName, www.bytes);
   }
   
}
