/*
 * Shows a badge on the top bar when PrismicManager reports a new inbox version, listening to
 * OnInboxUpdate only while enabled. The first child button opens the messages screen and passes
 * along a callback that hides the badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITopBarNotifications : MonoBehaviour
{
    public GameObject notification;

    private Image notificationIcon;
    private Text notificationText;
    private Button messageScreenButton;

    private void Awake()
    {
        if(notification != null)
        {
            // Without a notification object this stays null, and ShowNotification then does
            // nothing.
            notificationText = notification.GetComponentInChildren<Text>();
        }
    }
    
    private void OnEnable()
    {
        PrismicManager.OnInboxUpdate += ShowNotification;
    }

    private void OnDisable()
    {
        PrismicManager.OnInboxUpdate -= ShowNotification;
    }

    private void Start()
    {
        if (messageScreenButton == null)
        {
            messageScreenButton = GetComponentInChildren<Button>();
            messageScreenButton.onClick.AddListener(() => Game.mainScreen.OpenMessages(() => clearNotifications()));
        }

        // The badge starts hidden until the first update that reports a new version.
        notification.SetActive(false);
    }

    private void ShowNotification(bool newVersion, System.Collections.Generic.List<ProcessedInboxMessage> inbox)
    {
        // Updates that report no new version leave the badge as it is, so only the messages button
        // clears it.
        if (notification != null && notificationText != null && newVersion)
        {
            notification.SetActive(true);
            notificationText.text = "!";
            Animator notificationAnimator = notification.GetComponent<Animator>(); 
                
            if (notificationAnimator != null)
            {
                notificationAnimator.SetTrigger("hasNotification");
            }
        }
    }

    private void clearNotifications()
    {
        notification.SetActive(false);
    }
}
