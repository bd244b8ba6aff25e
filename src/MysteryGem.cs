/*
 * Cycles a gem image through its sprite list, one step per NextSprite call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MysteryGem : MonoBehaviour 
{

    #region Inspector

    [SerializeField]
    Image Gem;
    
    int SpriteType = 0;

    [SerializeField]
    List<Sprite> Sprites = new List<Sprite>();

    #endregion

	#region Frontend

	public void NextSprite ()
    {
        // The index wraps from 6 back to 0, so Sprites needs at least seven entries.
        if (SpriteType == 6)
        {
            SpriteType = 0;
        } else
        {
            SpriteType++;
        }

        Gem.sprite = Sprites[SpriteType];
    }

	#endregion
}
