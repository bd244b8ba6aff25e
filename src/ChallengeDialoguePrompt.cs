/*
 * Generic confirm dialog. Init sets the title, text and action; the positive button runs that
 * action, if any, and then hides, while cancel hides without running it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeDialoguePrompt : MonoBehaviour
{
    public Text Title;
    public Text DialogueText;

    private Action _positiveAction;
    
    public void Init(string title, string dialogueText, Action positiveAction)
    {
        Title.text = title;
        DialogueText.text = dialogueText;
        _positiveAction = positiveAction;
        
        gameObject.SetActive(true);
    }

    public void DidClickCancel()
    {
        gameObject.SetActive(false);
    }

    public void DidClickPositiveButton()
    {
        _positiveAction?.Invoke();
        gameObject.SetActive(false);
    }
}
