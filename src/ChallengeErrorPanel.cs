/*
 * Shows an error message in a popup with an appear animation and ignores new messages while the
 * popup is open; DidDismissError plays the closing animation and HideError deactivates the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeErrorPanel : MonoBehaviour
{
    public GameObject ErrorPopup;
    public Text ErrorMessage;

    public void ChallengeDisplayErrorPanel(string errorMessage)
    {
        if(ErrorPopup.activeSelf)
            return;
        
        ErrorPopup.SetActive(true);
        
        ErrorMessage.text = errorMessage;

        var anim = gameObject.GetComponent<Animation>();
        anim.Play("ErrorPanelPopup");
    }

    public void DidDismissError()
    {
        var anim = gameObject.GetComponent<Animation>();
        anim.Play("ErrorPanelPopupDisapear");
    }

    public void HideError()
    {
        ErrorPopup.SetActive(false);
    }
}
