/*
 * Stores and reads a user id and token pair through a keychain-style interface driven by result
 * callbacks. On this build both requests report failure at once with a fixed message instead of
 * reaching any store. The _KeychainDid methods are the result entry points: each checks which
 * callback is pending and calls it with an error or the parsed credential.
 */
using UnityEngine;

[System.Serializable]
public class UserCredential 
{
    public string account;
    public string token;

}

public class CredentialManager : MonoBehaviour
{
    /// <summary>
    /// A null error means success.
    /// </summary>
    public delegate void SetUserCredentialDidComplete(string error);

    public delegate void GetUserCredentialDidComplte(string error, string userId, string token);

    public event SetUserCredentialDidComplete OnSetUserCredentialComplete;

    public event GetUserCredentialDidComplte OnGetUserCredentialComplete;

    public void SeUserCredential(string userId, string token, SetUserCredentialDidComplete callback)
    {
        // Assigning replaces every earlier subscriber, and clearing the other event means
        // _KeychainDidFail only reports to the request just made.
        OnSetUserCredentialComplete = callback;
        OnGetUserCredentialComplete = null;
        _KeychainDidFail("No KeyChain Support for this platform");
    }

    public void GetUserCredential(GetUserCredentialDidComplte callback)
    {
        OnGetUserCredentialComplete = callback;
        OnSetUserCredentialComplete = null;
        _KeychainDidFail("No KeyChain Support for this platform");
    }

   
    public void _KeychainDidInsertUser(string success)
    {
        Debug.LogWarning("Credential Manager - _KeychainDidInsertUser - success:" + success);
        if (OnSetUserCredentialComplete != null)
        {
            OnSetUserCredentialComplete(null);
        }
    }

    /// <summary>
    /// Expects JSON with "account" and "token" fields. Success needs both non-empty; otherwise the
    /// pending callback receives an error containing the raw input and null values.
    /// </summary>
    public void _KeychainDidGetUser(string credentialInfo)
    {
        Debug.Log("Credential Manager - _KeychainDidGetUser - credentialInfo received");
        if(OnGetUserCredentialComplete == null)
        {
            Debug.LogWarning("Credential Manager - _KeychainDidGetUser - OnGetUserCredentialComplete is missing:");
            return;
        }
        else
        {
            if(credentialInfo != null)
            {
                UserCredential userCredential = JsonUtility.FromJson<UserCredential>(credentialInfo);
                if(userCredential != null)
                {
                    string userId = userCredential.account;
                    string token = userCredential.token;
                    if(!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(token))
                    {
                        Debug.Log("Credential Manager - _KeychainDidGetUser - userId:" + userId);
                        OnGetUserCredentialComplete(null, userId, token);
                        return;
                    }
                }
            }
            string error = "Invalid credentialInfo: "+ credentialInfo;
            Debug.LogWarning("Credential Manager - _KeychainDidGetUser - error:" + error);

            OnGetUserCredentialComplete(error, null, null);
        }
    }

    /// <summary>
    /// Notifies whichever callback is pending; either one or both can be called, depending on what
    /// is still assigned.
    /// </summary>
    public void _KeychainDidFail(string error)
    {
        Debug.LogWarning("Credential Manager - _KeychainDidFail - error:" + error);

        if (OnGetUserCredentialComplete != null)
        {
            OnGetUserCredentialComplete(error, null, null);
        }

        if (OnSetUserCredentialComplete != null)
        {
            OnSetUserCredentialComplete(error);
        }
    }

}
