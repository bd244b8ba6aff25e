/*
 * Paints the front face of a player card from a PlayerInfo. It tints the border, highlights and
 * last name from the gem type, picks the rarity frame and arena background by _cardRarity, and
 * sets the gem icon, names and level. Init can be called again to repaint the same card for
 * another player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardFrontController : MonoBehaviour
{
    public GameObject _cardBorder;
    public GameObject _colorHightlights;

    public GameObject _arenaBackground;

    public GameObject _positionPanelWide;
    public GameObject _positionPanelNarrow;

    public GameObject _rarityFrame;

    public GameObject _gemIcon;

    public GameObject _firstName;
    public GameObject _lastName;

    public GameObject _levelNumber;

    public List<Sprite> _rarityFrames;
    public List<Sprite> _arenas;

    public void Init(PlayerInfo playerInfo)
    {
        _cardBorder.GetComponent<Image>().color = Game.GetColorForGem(playerInfo._gemType);
        _colorHightlights.GetComponent<Image>().color = Game.GetColorForGem(playerInfo._gemType);
        // _rarityFrames must hold an entry at each rarity index used, in rarity order; _arenas is
        // indexed the same way.
        _rarityFrame.GetComponent<Image>().sprite = _rarityFrames[playerInfo._cardRarity];

        if(_gemIcon != null)
        {
            _gemIcon.GetComponent<Image>().sprite = SpriteUtils.GetGem(Match3Gem.GetSpriteName(playerInfo._gemType, eGemBonusType.None));
        }

        if(_arenaBackground != null)
        {
            _arenaBackground.GetComponent<Image>().sprite = _arenas[playerInfo._cardRarity];
        }

        _firstName.GetComponent<Text>().text = playerInfo._firstName;
        _lastName.GetComponent<Text>().text = playerInfo._lastName;
        _lastName.GetComponent<Text>().color = Game.GetColorForGem(playerInfo._gemType);

        // Like the back face, this shows the one-based level (_level + 1).
        _levelNumber.GetComponent<Text>().text = (playerInfo._level + 1).ToString();
    }
}
