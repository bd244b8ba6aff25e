/*
 * Login screen that registers or authenticates a user with the typed credentials. On success it
 * hands the returned user id to the callback given to Init; on failure it shows an error under the
 * form.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

public class LoginPanel : MonoBehaviour
{
    public InputField UsernameInput;
    public InputField PasswordInput;

    public Text ErrorText;
    
    private Action<string> _loginAction;
    
    public void Init(Action<string> action)
    {
        _loginAction = action;
        gameObject.SetActive(true);

        UsernameInput.text = "operator_one";
        PasswordInput.text = "<PASSWORD>";
    }

    /// <summary>
    /// Only hides the panel; the stored callback stays set.
    /// </summary>
    public void Deinit()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Registration uses a fixed display name. Errors are read from the USERNAME key, and any other
    /// failure falls back to a generic message.
    /// </summary>
    public void DidClickRegisterButton()
    {
        new RegistrationRequest()
            .SetUserName(UsernameInput.text)
            .SetPassword(PasswordInput.text)
            .SetDisplayName("Operator One")
            .Send((response) => {
                if (response.HasErrors)
                {
                    string errorMessage = response.Errors.GetString("USERNAME");
                    errorMessage = errorMessage == null ? "Bad username/password" : errorMessage;
                    ErrorText.text = errorMessage;
                }
                else
                {
                    _loginAction.Invoke(response.UserId);
                }
            });
    }
    
    /// <summary>
    /// Authentication errors come from the DETAILS key instead, with the same fallback message.
    /// </summary>
    public void DidClickLoginButton()
    {
        new AuthenticationRequest()
            .SetUserName(UsernameInput.text)
            .SetPassword(PasswordInput.text)
            .Send((response) => {
                if (response.HasErrors)
                {
                    string errorMessage = response.Errors.GetString("DETAILS");
                    errorMessage = errorMessage == null ? "Bad username/password" : errorMessage;
                    ErrorText.text = errorMessage;
                }
                else
                {
                    _loginAction.Invoke(response.UserId);
                }
            });
    }
}
