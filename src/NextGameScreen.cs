/*
 * Forwards the help and Facebook buttons on the next-game screen to the main screen's input
 * events.
 */
using UnityEngine;
using UnityEngine.UI;

public class NextGameScreen : MonoBehaviour
{
    #region Inspector

    [SerializeField]
    private Button _facebookConnectButton;
    [SerializeField]
    private Button _helpButton;
    #endregion

    public void DidTapHelpButton()
    {
        // Game.mainScreen itself is not checked, so it must exist when a button is tapped.
        if (Game.mainScreen.inputEvents != null)
        {
            Game.mainScreen.inputEvents.HandleNextGameScreenHelp();
        }
    }

    public void DidTapFacebookConnectButton()
    {
        if (Game.mainScreen.inputEvents != null)
        {
            Game.mainScreen.inputEvents.HandleFacebookConnect();
        }
    }
}
