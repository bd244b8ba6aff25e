/*
 * Holds the text element for a challenge error message.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeErrorPopup : MonoBehaviour
{
    public Text ErrorText;
}
