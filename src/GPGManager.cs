using System;
using UnityEngine;

/// <summary>
/// Google Play Games sign-in for account linking, through the engine's social platform: a
/// successful sign-in calls onSignedIn; a failed one tells the user and calls nothing.
/// </summary>
public class GPGManager : MonoBehaviour
{
    public void AuthenticateUser(Action onSignedIn)
    {
        Social.localUser.Authenticate(success =>
        {
            if (success)
            {
                Debug.Log("GPGManager - signed in");
                if (onSignedIn != null)
                {
                    onSignedIn();
                }
                return;
            }
            Debug.LogWarning("GPGManager - sign-in failed");
            Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GPG_POPUP_TITLE"),
                LocalizationUtil.GetString("GPG_CONNECT_FAILED"), false, true, false, null, null, null);
        });
    }

    public void LogOut()
    {
        Debug.Log("GPGManager - signed out");
    }
}
