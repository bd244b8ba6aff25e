/*
 * Holds the text and icon references that FTUE fills before showing the gem panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTUEPanel : MonoBehaviour
{
    #region Inspector Members
    public Text TitleText;
    public Text DescriptionText;
    public Text ButtonText;

    public Image IconImage;
    #endregion
}
