/*
 * A reusable popup. Show sets its text, optional fields and three buttons, stores the confirm and
 * cancel callbacks, plays the "Open" animation and turns off main-screen swiping. Confirm and
 * Cancel run the stored callback and then, unless told not to, play "Close" and drop the
 * callbacks; Hide closes without running either. The object needs an Animation component with both
 * clips and at least three entries in _buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Modal : MonoBehaviour
{

    //members
    public Text _message;
    public Text _title;

    public Text _bottomTextField;
    public Text _rightTextField;
    public Image _topImageBox;
    public Image _leftImageBox;

    private Action _confirmCallback;
    private Action _cancelCallback;
    /// <summary>
    /// Index 0 is the cancel button, 1 the confirm button and 2 the hide button; Show reads all
    /// three.
    /// </summary>
    public List<GameObject> _buttons = new List<GameObject>();

    /// <summary>
    /// Set on every Show; false keeps the popup open after its callback runs.
    /// </summary>
    private bool _doCleanUpAfterConfirmCallback = true;
    private bool _doCleanUpAfterCancelCallback = true;

    #region Back end

    //this can work with other objects in the scene via a callback action
    public void Show(string title, string message, 
                    bool confirm = true, 
                    bool cancel = true, 
                    bool hide = false, 
                    Action confirmCallback = null, 
                    Action cancelCallback = null, 
                    GameObject displayObject = null, 
                    string confirmLabel = "Confirm", 
                    string cancelLabel = "Cancel", 
                    string confirmLabelColorString = "#92FF33FF",
                    string cancelLabelColorString = "#FF0000FF", 
                    string confirmLabelTextString = "#FFFFFFFF", 
                    string cancelLabelTextString = "#FFFFFFFF", 
                    bool doCleanUpAfterConfirmCallback = true, 
                    bool doCleanUpAfterCancelCallback = true,
                    string bottomText = "",
                    string rightText = "",
                    Action topImageCallback = null,
                    Action leftImageCallback = null,
                    string topImageFile = null,
                    string leftImageFile = null
                    )
    {
        // Both callbacks are cleared here, so a callback from an earlier Show never carries over.
        _confirmCallback = null;
        _cancelCallback = null;

        // The object is activated before its Animation is played, since Show may be called while
        // it is inactive.
        gameObject.SetActive(true);

        Animation animationComponent = gameObject.GetComponent<Animation>();
        animationComponent.Play("Open");

        // Swiping stays off until Cancel or Hide turns it back on.
        if (Game.mainScreen != null)
        {
            Game.mainScreen.SwipeEnabled = false;
        }


        if (confirmCallback != null)
        {
            _confirmCallback = confirmCallback;
        }

        if (cancelCallback != null)
        {
            _cancelCallback = cancelCallback;
        }

        // An empty title leaves the previous title text in place, while an empty message, bottom
        // text or right text hides that field.
        if (!string.IsNullOrEmpty(title))
        {
            _title.text = title;
        }

        if (!string.IsNullOrEmpty(message))
        {
            _message.text = message;
            _message.gameObject.SetActive(true);
        } else
        {
            _message.gameObject.SetActive(false);
        }


        if (!string.IsNullOrEmpty(bottomText))
        {
            _bottomTextField.text = bottomText;
            _bottomTextField.gameObject.SetActive(true);
        }
        else
        {
            _bottomTextField.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(rightText))
        {
            _rightTextField.text = rightText;
            _rightTextField.gameObject.SetActive(true);
        }
        else
        {
            _rightTextField.gameObject.SetActive(false);
        }


        _doCleanUpAfterConfirmCallback = doCleanUpAfterConfirmCallback;
        _doCleanUpAfterCancelCallback = doCleanUpAfterCancelCallback;

        Color confirmButtonColor = new Color(146f,255f,51f,255f);
        Color cancelButtonColor = new Color(255f, 0f, 0f, 255f);
        Color confirmTextColor = new Color(255f, 255f, 255f, 255f);
        Color cancelTextColor = new Color(255f, 255f, 255f, 255f);

        // TryParseHtmlString always writes its out argument, so these parsed values replace the
        // Color values set above.
        ColorUtility.TryParseHtmlString(confirmLabelColorString, out confirmButtonColor);
        ColorUtility.TryParseHtmlString(cancelLabelColorString, out cancelButtonColor);
        ColorUtility.TryParseHtmlString(confirmLabelTextString, out confirmTextColor);
        ColorUtility.TryParseHtmlString(cancelLabelTextString, out cancelTextColor);

        // The cancel label and colors go on button 0 and the confirm ones on button 1; each
        // button's active state comes from the cancel, confirm and hide flags.
        _buttons[0].GetComponentInChildren<Text>(true).text = cancelLabel;
        _buttons[0].GetComponentInChildren<Text>(true).color = cancelTextColor;
        _buttons[0].GetComponent<Image>().color = cancelButtonColor;
        _buttons[0].SetActive(cancel);

        _buttons[1].GetComponentInChildren<Text>(true).text = confirmLabel;
        _buttons[1].GetComponentInChildren<Text>(true).color = confirmTextColor;
        _buttons[1].GetComponent<Image>().color = confirmButtonColor;
        _buttons[1].SetActive(confirm);

        _buttons[2].SetActive(hide);

    }

    public void Confirm()
    {
        // The flag is read before the callback runs because the callback may call Show, which
        // overwrites it.
        bool localCleanUpVar = _doCleanUpAfterConfirmCallback;

        if (_confirmCallback != null)
        {
            _confirmCallback();
        }
        if (localCleanUpVar)
        {
            cleanup();
        }
    }

    public void Cancel()
    {
        bool localCleanUpVar = _doCleanUpAfterCancelCallback;

        if (_cancelCallback != null)
        {
            _cancelCallback();
        }
        if (localCleanUpVar)
        {
            cleanup();
        }

        // Swiping is turned back on even when cleanup was skipped.
        if (Game.mainScreen != null)
        {
            Game.mainScreen.SwipeEnabled = true;
        }
    }

    public void Hide()
    {
        cleanup();

        if (Game.mainScreen != null)
        {
            Game.mainScreen.SwipeEnabled = true;
        }
    }

    #endregion

    public void DidTapOnTopImage()
    {
    }

    public void DidTapOnLeftImage()
    {
    }

    /// <summary>
    /// Plays the "Close" clip and clears both callbacks so a later tap cannot rerun them; it does
    /// not deactivate the object or restore swiping itself.
    /// </summary>
    private void cleanup()
    {
        Animation animationComponent = gameObject.GetComponent<Animation>();
        animationComponent.Play("Close");

        _confirmCallback = null;
        _cancelCallback = null;
    }

}
