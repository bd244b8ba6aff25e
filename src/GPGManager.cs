using System;
using UnityEngine;

/// <summary>
/// Google Play Games sign-in for account linking. No Play Games service is present on this
/// platform, so sign-in fails: the user is told and onSignedIn is not called.
/// </summary>
public class GPGManager : MonoBehaviour
{
    public void AuthenticateUser(Action onSignedIn)
    {
        Debug.LogWarning("GPGManager - Google Play Games is not available, sign-in failed");
        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GPG_POPUP_TITLE"),
            LocalizationUtil.GetString("GPG_CONNECT_FAILED"), false, true, false, null, null, null);
    }

    public void LogOut()
    {
        Debug.Log("GPGManager - signed out");
    }
}
