/*
 * Fills a two-button dialog's texts and forwards button presses to subscribed listeners as a Left
 * or Right value.
 */
using UnityEngine.UI;

public class DialoguePrompt : UnityEngine.MonoBehaviour
{

    public enum ButtonClick
    {
        Left, Right
    }

    public delegate void DidClickButton(ButtonClick buttonClick);

    public event DidClickButton DidClickButtonListeners;

    public Text TitleText;
    public Text ContentText;
    public Text LeftButtonText;
    public Text RightButtonText;

    /// <summary>
    /// Each text is set only when its Text reference is assigned. The listener is added rather than
    /// replaced, so repeated calls keep earlier listeners, and all of them fire.
    /// </summary>
    public void InitDialoguePrompt(string title, string content, string leftButtonText, string rightButtonText, DidClickButton clickButtonListener)
    {
        if (TitleText != null)
        {
            TitleText.text = title;
        }
        
        if (ContentText != null)
        {
            ContentText.text = content;
        }
        
        if (LeftButtonText != null)
        {
            LeftButtonText.text = leftButtonText;
        }
        
        if (RightButtonText != null)
        {
            RightButtonText.text = rightButtonText;
        }
        
        DidClickButtonListeners += clickButtonListener;
    }

    /// <summary>
    /// The int is cast to ButtonClick, so 0 means Left and 1 means Right; with no listeners the
    /// press is dropped.
    /// </summary>
    public void DidClickButtonAction(int i)
    {
        if (DidClickButtonListeners != null)
        {
            DidClickButtonListeners((ButtonClick)i);
        }
    }
}
