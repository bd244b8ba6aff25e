/*
 * Shows a short text popup by setting an upper-cased word and a glow color, then firing the "Play"
 * animator trigger. All three overloads follow the same steps. The glow color is looked up from
 * the word type in popUpWordColor, or set to plain gray when only a string is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Manages a temporary notification popup 
/// </summary>
public class EffectPopUp : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private TextMeshProUGUI popupTextMesh;

    [SerializeField]
    private Animator popupAnimator;

    #endregion

    #region Fields

    /// <summary>
    /// Maps each popup word type to its glow color; a type missing here makes the lookup in
    /// PlayPopupEffect throw KeyNotFoundException.
    /// </summary>
    public Dictionary<PopUpWordType, Color> popUpWordColor = new Dictionary<PopUpWordType, Color>() {
            { PopUpWordType.SHOOT, new Color(1f, 1f, 1f, 1f) }, //white
            { PopUpWordType.PASS, new Color(0.1f, 0.2f, 0.9f, 1f) }, //blue
            { PopUpWordType.MISS, new Color(0.65f, 0.65f, 0.65f, 1f) }, //grey
            { PopUpWordType.BLOCKED, new Color(0.9f, 0.1f, 0f, 1f) }, //red
            { PopUpWordType.GOAL, new Color(0.8f, 0.1f, 0.1f, 1f) }, //red
            { PopUpWordType.SCORES, new Color(0.5f, 0.8f, 0.1f, 1f) }, //green
            { PopUpWordType.POWERUP, new Color(0.9f, 0.7f, 0.3f, 1f) }, //yellow
            { PopUpWordType.POWERPLAY, new Color(1f, 0.65f, 0.1f, 1f) }, //orange
            { PopUpWordType.PENALTY, new Color(0.65f, 0.65f, 0.65f, 1f) }, //grey
            { PopUpWordType.INJURY, new Color(0.6f, 0.1f, 0f, 1f) }, //dark red
            { PopUpWordType.GREAT, new Color(0.2f, 0.8f, 0.2f, 1f) }, //light green
            { PopUpWordType.AWESOME, new Color(1f, 0.8f, 0.2f, 1f) }, //yellow
            { PopUpWordType.AMAZING, new Color(1f, 0.8f, 0.2f, 1f) }, //yellow
            };

    #endregion

    #region Functions

    public void PlayPopupEffect(PopUpWordType word)
    {
        // The enum name becomes the shown text, e.g. POWERPLAY shows as "POWERPLAY".
        popupTextMesh.text = word.ToString().ToUpper();
        // Sets the color on the font's material through the "_GlowColor" property rather than on
        // the text component.
        popupTextMesh.font.material.SetColor("_GlowColor", popUpWordColor[word]);

        popupAnimator.SetTrigger("Play");
    }

    /// <summary>
    /// Lets custom text reuse a word type's color, e.g. a player name shown with the GOAL color.
    /// </summary>
    public void PlayPopupEffect(string word, PopUpWordType wordType)
    {
        popupTextMesh.text = word.ToUpper();
        popupTextMesh.font.material.SetColor("_GlowColor", popUpWordColor[wordType]);

        popupAnimator.SetTrigger("Play");
    }

    public void PlayPopupEffect(string word)
    {
        popupTextMesh.text = word.ToUpper();
        // Uses a fixed gray glow, since a free-text word has no word type to look up.
        popupTextMesh.font.material.SetColor("_GlowColor", Color.gray);

        popupAnimator.SetTrigger("Play");
    }

    #endregion
}
