/*
 * Fills a dialogue's title, body and button label, skipping any Text field that is not assigned,
 * and relays button clicks to every subscribed listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupDialogue : MonoBehaviour
{
	public Text TitleText;
	public Text ContentText;
	public Text DismissButtonText;

	public event DidClickButton DidClickButtonListeners;
	public delegate void DidClickButton();
		

	public void InitDialoguePrompt(string title, string content, DidClickButton clickButtonListener, string dismissButtonText = "OK")
	{
		if (TitleText != null) TitleText.text = title;
		if (ContentText != null) ContentText.text = content;
		if (DismissButtonText != null) DismissButtonText.text = dismissButtonText;

		// Listeners accumulate. Calling InitDialoguePrompt again on the same instance adds another
		// listener, and all of them fire on the next click.
		DidClickButtonListeners += clickButtonListener;
	}

	public void DidClickButtonAction()
	{
		if (DidClickButtonListeners != null)
			DidClickButtonListeners();
	}
}
