/*
 * Loads sprites from Resources folders, keeps them in static caches for the rest of the process,
 * and maps a player's powerup or gem type to an icon, a colour or a blocker sprite. Whole-folder
 * loads go into an array cache. Single sprites go into one dictionary shared by gems, overlays,
 * portraits, powerup icons and objective icons. Each lookup checks the cache first and loads only
 * on a miss.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteUtils
{
	/// <summary>
	/// Single-sprite keys carry no folder name. A name used in two folders therefore returns
	/// whichever sprite was cached first.
	/// </summary>
	private static Dictionary<string, Sprite> cacheData = new Dictionary<string, Sprite>();
	private static Dictionary<string, Sprite[]> cachedDataArray = new Dictionary<string, Sprite[]>();

	private const string BOOST_ICON = "BoostIcon";
	private const string EVENT_ICON = "EventIcons";
	private const string PORTRAITS = "Portraits";
	private const string GEMS = "Gems";
	private const string LOCKERS = "Lockers";
	private const string STORE_ITEMS = "storeItems";

    #region Cache Methods
    /// <summary>
    /// Joins the folder and the name with a slash, so GEMS and "abc" give "Gems/abc".
    /// </summary>
    private static string GetFullPath(string path, string key)
	{
		return string.Format("{0}/{1}", path, key);
	}

	/// <summary>
	/// Returns null both for a missing key and for a key cached as null, so callers treat either
	/// case as a miss and load again.
	/// </summary>
	private static Sprite GetCacheSprite(string key)
	{
		if (cacheData.ContainsKey(key))
		{
			return cacheData[key];
		}
		else
		{
			return null;
		}
	}

	private static Sprite[] GetCachedSpriteArray(string key)
	{
		if (cachedDataArray.ContainsKey(key))
		{
			return cachedDataArray[key];
		}
		else
		{
			return null;
		}
	}
    #endregion

    #region Sprite Methods
    /// <summary>
    /// Loads every sprite under the storeItems folder on the first call and reuses that array
    /// afterwards. Add is reached only when nothing is cached under the key.
    /// </summary>
    public static Sprite[] GetStoreItems()
    {
		Sprite[] returnData = GetCachedSpriteArray(STORE_ITEMS);

        if (returnData == null)
		{
			returnData = Resources.LoadAll<Sprite>(STORE_ITEMS);
			cachedDataArray.Add(STORE_ITEMS, returnData);
		}

		return returnData;
    }

	/// <summary>
	/// Follows the same pattern as GetStoreItems, for the Lockers folder.
	/// </summary>
	public static Sprite[] GetLockers()
    {
		Sprite[] returnData = GetCachedSpriteArray(LOCKERS);

		if (returnData == null)
		{
			returnData = Resources.LoadAll<Sprite>(LOCKERS);
			cachedDataArray.Add(LOCKERS, returnData);
		}

		return returnData;
	}

	/// <summary>
	/// A failed load caches null under the key; the next call sees null and loads again.
	/// </summary>
	public static Sprite GetGem(string key)
	{
		Sprite returnData = GetCacheSprite(key);

		if (returnData == null)
		{
			string fullPath = GetFullPath(GEMS, key);

			returnData = Resources.Load<Sprite>(fullPath);
			cacheData[key] = returnData;
		}

		return returnData;
	}

	/// <summary>
	/// Overlays load from the Gems folder and sit in the same dictionary as gems, so a gem and an
	/// overlay with the same name share one entry.
	/// </summary>
	public static Sprite GetOverlay(string key)
	{
		Sprite returnData = GetCacheSprite(key);

		if (returnData == null)
		{
			string fullPath = GetFullPath(GEMS, key);

			returnData = Resources.Load<Sprite>(fullPath);
			cacheData[key] = returnData;
		}

		return returnData;
	}

	/// <summary>
	/// Unlike GetGem, this method does not cache a failed load. It calls itself with the key "0"
	/// instead and returns that portrait.
	/// </summary>
	public static Sprite GetPortrait(string key)
	{
		Sprite returnData = GetCacheSprite(key);

		if (returnData == null)
		{
			string fullPath = GetFullPath(PORTRAITS, key);

			returnData = Resources.Load<Sprite>(fullPath);

            if (returnData == null)
            {
				returnData = GetPortrait("0");
            }
            else
            {
				cacheData.Add(key, returnData);
			}
		}

		return returnData;
	}

	/// <summary>
	/// Picks an icon name from the powerup type, then loads it from BoostIcon through the shared
	/// cache, caching a failed load as null as GetGem does. Several types share one icon, for
	/// example Buff and BoardShuffle both use "jumble_v2".
	/// </summary>
	public static Sprite GetPowerupSprite(PlayerInfo playerInfo)
	{
		string key = string.Empty;

		switch (playerInfo._powerupType)
		{
			case PlayerInfo.ePowerupType.AddColor:
				{
					// A non-negative powerupValue is cast to a gem type and overrides the player's
					// own type, and a negative value falls back to _gemType. Example: powerupValue
					// 2 uses the gem type whose value is 2, whatever _gemType holds.
					eGemType gemType = playerInfo.powerupValue >= 0 ? (eGemType)playerInfo.powerupValue : playerInfo._gemType;

					switch (gemType)
					{
						case eGemType.Defense:
							key = "add_shield";
							break;
						case eGemType.Sniper:
							key = "add_sniper";
							break;
						case eGemType.PuckHandling:
							key = "add_skate";
							break;
						case eGemType.Toughness:
							key = "add_glove";
							break;
						case eGemType.Puck:
							key = "add_puck";
							break;
						case eGemType.Passing:
							key = "add_stick";
							break;
						case eGemType.Heart:
							key = "add_energy";
							break;
					}
				}
				break;
			case PlayerInfo.ePowerupType.Buff:
				key = "jumble_v2";
				break;
			case PlayerInfo.ePowerupType.Debuff:
				key = "remove_blockers_v4";
				break;
			case PlayerInfo.ePowerupType.BoardDefense:
				key = "remove_blockers_v2";
				break;
			case PlayerInfo.ePowerupType.AddAttackCounter:
				key = "delay_attack";
				break;
			case PlayerInfo.ePowerupType.KillOpponent:
				key = "kill";
				break;
			case PlayerInfo.ePowerupType.AttackNow:
				key = "attack_all_v1";
				break;
			case PlayerInfo.ePowerupType.AddPucks:
				key = "add_puck";
				break;
			case PlayerInfo.ePowerupType.AddEnergy:
				key = "add_energy";
				break;
			case PlayerInfo.ePowerupType.BoardShuffle:
				key = "jumble_v2";
				break;
			case PlayerInfo.ePowerupType.ExplodeGems:
				key = "bomb";
				break;
			case PlayerInfo.ePowerupType.ExplodeRow:
				key = "horizontal_bomb";
				break;
			case PlayerInfo.ePowerupType.ExplodeColumn:
				key = "vertical_bomb";
				break;
			case PlayerInfo.ePowerupType.BoostSniperAttack:
				key = "red_attack_boost";
				break;
			case PlayerInfo.ePowerupType.BoostSniperDefence:
				key = "red_defence_boost";
				break;
			case PlayerInfo.ePowerupType.BoostSniperEnergy:
				key = "red_energy_boost";
				break;
			case PlayerInfo.ePowerupType.BoostPuckHandlingAttack:
				key = "green_attack_boost";
				break;
			case PlayerInfo.ePowerupType.BoostPuckHandlingDefence:
				key = "green_defence_boost";
				break;
			case PlayerInfo.ePowerupType.BoostPuckHandlingEnergy:
				key = "green_energy_boost";
				break;
			case PlayerInfo.ePowerupType.BoostPassingAttack:
				key = "orange_attack_boost";
				break;
			case PlayerInfo.ePowerupType.BoostPassingDefence:
				key = "orange_defence_boost";
				break;
			case PlayerInfo.ePowerupType.BoostPassingEnergy:
				key = "orange_energy_boost";
				break;
			case PlayerInfo.ePowerupType.BoostDefenseAttack:
				key = "blue_attack_boost";
				break;
			case PlayerInfo.ePowerupType.BoostDefenseDefence:
				key = "blue_defence_boost";
				break;
			case PlayerInfo.ePowerupType.BoostDefenseEnergy:
				key = "blue_energy_boost";
				break;
			case PlayerInfo.ePowerupType.BoostToughnessAttack:
				key = "purple_attack_boost";
				break;
			case PlayerInfo.ePowerupType.BoostToughnessDefence:
				key = "purple_defence_boost";
				break;
			case PlayerInfo.ePowerupType.BoostToughnessEnergy:
				key = "purple_energy_boost";
				break;
		}

		Sprite returnData = GetCacheSprite(key);

		if (returnData == null)
		{
			string fullPath = GetFullPath(BOOST_ICON, key);

			returnData = Resources.Load<Sprite>(fullPath);
			cacheData[key] = returnData;
		}

		return returnData;
	}

	/// <summary>
	/// Maps the powerup type to a colour index, then maps that index to a Color32. Example:
	/// AddColor with powerupValue -1 and _gemType Sniper sets value 2, which yields (249, 29, 29,
	/// 255).
	/// </summary>
	public static Color32 GetPowerupColor(PlayerInfo playerInfo)
	{
		int value = 0;

		switch (playerInfo._powerupType)
		{
			case PlayerInfo.ePowerupType.AddColor:
				{
					// Makes the same gem-type choice as GetPowerupSprite: a non-negative
					// powerupValue takes priority over _gemType.
					eGemType gemType = playerInfo.powerupValue >= 0 ? (eGemType)playerInfo.powerupValue : playerInfo._gemType;

					switch (gemType)
					{
						case eGemType.Defense:
							value = 3;
							break;
						case eGemType.Sniper:
							value = 2;
							break;
						case eGemType.PuckHandling:
							value = 4;
							break;
						case eGemType.Toughness:
							value = 5;
							break;
						case eGemType.Puck:
							value = 0;
							break;
						case eGemType.Passing:
							value = 1;
							break;
						case eGemType.Heart:
							value = 6;
							break;
					}
				}
				break;
			case PlayerInfo.ePowerupType.Buff:
				value = 6;
				break;
			case PlayerInfo.ePowerupType.Debuff:
				value = 0;
				break;
			case PlayerInfo.ePowerupType.BoardDefense:
				value = 2;
				break;
			case PlayerInfo.ePowerupType.AddAttackCounter:
				value = 3;
				break;
			case PlayerInfo.ePowerupType.KillOpponent:
				value = 2;
				break;
			case PlayerInfo.ePowerupType.AttackNow:
				value = 2;
				break;
			case PlayerInfo.ePowerupType.AddPucks:
				value = 0;
				break;
			case PlayerInfo.ePowerupType.AddEnergy:
				value = 6;
				break;
			case PlayerInfo.ePowerupType.BoardShuffle:
				value = 6;
				break;
			case PlayerInfo.ePowerupType.ExplodeGems:
				value = 0;
				break;
			case PlayerInfo.ePowerupType.ExplodeRow:
				value = 0;
				break;
			case PlayerInfo.ePowerupType.ExplodeColumn:
				value = 0;
				break;
			case PlayerInfo.ePowerupType.BoostSniperAttack:
				value = 2;
				break;
			case PlayerInfo.ePowerupType.BoostSniperDefence:
				value = 2;
				break;
			case PlayerInfo.ePowerupType.BoostSniperEnergy:
				value = 2;
				break;
			case PlayerInfo.ePowerupType.BoostPuckHandlingAttack:
				value = 1;
				break;
			case PlayerInfo.ePowerupType.BoostPuckHandlingDefence:
				value = 1;
				break;
			case PlayerInfo.ePowerupType.BoostPuckHandlingEnergy:
				value = 1;
				break;
			case PlayerInfo.ePowerupType.BoostPassingAttack:
				value = 4;
				break;
			case PlayerInfo.ePowerupType.BoostPassingDefence:
				value = 4;
				break;
			case PlayerInfo.ePowerupType.BoostPassingEnergy:
				value = 4;
				break;
			case PlayerInfo.ePowerupType.BoostDefenseAttack:
				value = 3;
				break;
			case PlayerInfo.ePowerupType.BoostDefenseDefence:
				value = 3;
				break;
			case PlayerInfo.ePowerupType.BoostDefenseEnergy:
				value = 3;
				break;
			case PlayerInfo.ePowerupType.BoostToughnessAttack:
				value = 5;
				break;
			case PlayerInfo.ePowerupType.BoostToughnessDefence:
				value = 5;
				break;
			case PlayerInfo.ePowerupType.BoostToughnessEnergy:
				value = 5;
				break;
		}

		// Opaque white stays for index 0, for any index outside 1 to 6, and for any type without a
		// case.
		Color32 returnData = new Color32(255, 255, 255, 255);

		switch (value)
		{
			case 1:
				returnData = new Color32(193, 249, 29, 255);
				break;
			case 2:
				returnData = new Color32(249, 29, 29, 255);
				break;
			case 3:
				returnData = new Color32(26, 128, 255, 255);
				break;
			case 4:
				returnData = new Color32(255, 185, 16, 255);
				break;
			case 5:
				returnData = new Color32(218, 45, 255, 255);
				break;
			case 6:
				returnData = new Color32(255, 240, 0, 255);
				break;
		}

		return returnData;
	}
    
	/// <summary>
	/// Chooses the blocker sprite for a CPU attack from the player's gem type, going through GetGem
	/// and therefore its cache. Defense uses an overlay name rather than a sprite name.
	/// PuckHandling and Passing pick the newer sprites when Hockey.game is null or enables
	/// _useNewCpuBlockerGems, and the older ones otherwise. Gem types without a case return null.
	/// </summary>
	public static Sprite GetCpuAttackSprite(PlayerInfo playerInfo)
	{
		Sprite returnData;

		switch (playerInfo._gemType)
		{
			case eGemType.Defense:
				returnData = GetGem(Match3Gem.GetOverlayName(eGemType.Defense, eGemBonusType.CPU_Ice));
				break;
			case eGemType.Sniper:

				returnData = GetGem(Match3Gem.GetSpriteName(eGemType.CPU_Sniper, eGemBonusType.None));
				break;
			case eGemType.PuckHandling:

				if (Hockey.game == null || Hockey.game._useNewCpuBlockerGems)
                {
					returnData = GetGem(Match3Gem.GetSpriteName(eGemType.PuckHandling, eGemBonusType.CPU_RandomBomb));
				}
                else
                {
					returnData = GetGem(Match3Gem.GetSpriteName(eGemType.CPU_Sniper, eGemBonusType.None));
				}

				break;
			case eGemType.Toughness:
				returnData = GetGem(Match3Gem.GetSpriteName(eGemType.CPU_Injury, eGemBonusType.None));
				break;
			case eGemType.Passing:

				if (Hockey.game == null || Hockey.game._useNewCpuBlockerGems)
                {
					returnData = GetGem(Match3Gem.GetSpriteName(eGemType.CPU_Double, eGemBonusType.None));
				}
                else
                {
					returnData = GetGem(Match3Gem.GetSpriteName(eGemType.CPU_Injury, eGemBonusType.None));
				}
				break;
			default:
				returnData = null;
				break;
		}

		return returnData;
	}

	/// <summary>
	/// Uses the enum's integer both as the file name in EventIcons and in the cache key. The
	/// "incentive_" prefix keeps these keys apart from other cached names. Example: a type whose
	/// value is 3 is cached as "incentive_3" and loaded from "EventIcons/3". A failed load is
	/// cached as null and retried on the next call.
	/// </summary>
	public static Sprite GetObjectiveSprite(IncentiveType type)
	{
		int intType = (int)type;
		Sprite returnData = GetCacheSprite("incentive_" + intType);

		if (returnData == null)
		{
			string fullPath = GetFullPath(EVENT_ICON, intType.ToString());

			returnData = Resources.Load<Sprite>(fullPath);
			cacheData["incentive_" + intType] = returnData;
		}

		return returnData;
	}
    #endregion
}
