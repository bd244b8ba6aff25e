/*
 * Loads a JSON list of player records at startup and indexes them three ways (by index, by card
 * rarity and by position) for direct lookups and random picks. It also maps gem types to attack
 * multipliers and keeps per-card-type upgrade tables indexed by level. Start builds the gem map
 * and then starts the LoadDB coroutine, which sets isLoaded only after every index is filled, so
 * lookups made earlier find empty indexes. PlayerInfo holds one player's min/max stat ranges and
 * derives its current stats by interpolating across its level. RosterInfo is a copyable per-slot
 * record of scale factors, and the comparer treats two players as equal by _idx alone.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[System.Serializable]
public class PlayerInfoCollection
{
	/// <summary>
	/// Filled by JsonUtility from the top-level "players" array of the database file.
	/// </summary>
	public PlayerInfo[] players;
}


[System.Serializable]
public class UpgradeInfo
{
	/// <summary>
	/// These defaults of 1 are what a caller gets whenever no table entry exists, because the
	/// fallbacks return a fresh UpgradeInfo.
	/// </summary>
	public int coins = 1;
	public int cards = 1;
	public int xp = 1;
}

[System.Serializable]
public class UpgradeData
{
	public List<UpgradeInfo> _info = new List<UpgradeInfo>();

	/// <summary>
	/// Levels inside the list index it directly, and levels past the end reuse the last entry; for
	/// example, with 3 entries level 7 returns _info[2]. An empty list yields a new all-ones
	/// default instead.
	/// </summary>
	public UpgradeInfo GetInfoForLevel(int currentLevel)
	{
		if (currentLevel < _info.Count)
		{
			return _info[currentLevel];
		}
		else if (_info.Count == 0)
		{
			return new UpgradeInfo();
		}

		// Past the end of the list. Return the last element
		return _info[_info.Count-1];
	}
}

[System.Serializable]
public class ColorAdvantage
{
	/// <summary>
	/// An attacker of this gem type gets COLOR_ADVANTAGE_MULT against strongVs and
	/// COLOR_DISADVANTAGE_MULT against weakVs.
	/// </summary>
	public eGemType gemType;
	public eGemType strongVs;
	public eGemType weakVs;
}

public class PlayerDatabase : MonoBehaviour
{
	public const float COLOR_ADVANTAGE_MULT = 1.2f;
	public const float COLOR_DISADVANTAGE_MULT = 0.8f;

	public PlayerInfoCollection _database;
	/// <summary>
	/// Set to true only at the very end of LoadDB, after all three indexes are built.
	/// </summary>
	protected bool _isLoaded = false;

	/// <summary>
	/// Joined to the config folder path in LoadDB.
	/// </summary>
	public string _dbFilename = "playerDB.json";

	/// <summary>
	/// Returned by GetRandomPlayerByCardRarity when a rarity has no players. It must exist in the
	/// loaded data, or that lookup throws KeyNotFoundException.
	/// </summary>
	public int _defaultPlayerIdx = 5;

	// Indexed by card type
	public List<UpgradeData> _upgradeInfoByCardType = new List<UpgradeData>();

	/// <summary>
	/// Holds the first player loaded for each index; later players with the same index are logged
	/// and left out here.
	/// </summary>
	protected Dictionary<int, PlayerInfo> _playersByIdx = new Dictionary<int, PlayerInfo>();
	/// <summary>
	/// Each list holds every loaded player of that rarity, including retired ones and ones with
	/// duplicate indices.
	/// </summary>
	protected Dictionary<int, List<PlayerInfo>> _playersByCardRarity = new Dictionary<int, List<PlayerInfo>>();
	/// <summary>
	/// A list is created only when its first player is added, so any list present has at least one
	/// entry.
	/// </summary>
	protected Dictionary<PlayerInfo.ePosType, List<PlayerInfo>> _playersByPos = new Dictionary<PlayerInfo.ePosType, List<PlayerInfo>>();

	public List<ColorAdvantage> _colorAdvantages = new List<ColorAdvantage>();
	/// <summary>
	/// Built in Start with Dictionary.Add, so a duplicate gemType in _colorAdvantages throws there
	/// and LoadDB is never started.
	/// </summary>
	protected Dictionary<eGemType, ColorAdvantage> _colorAdvantagesByGem = new Dictionary<eGemType, ColorAdvantage>();

	// Use this for initialization
	protected void Start ()
	{
		_isLoaded = false;

		// Map color advantages
		foreach(ColorAdvantage color in _colorAdvantages)
		{
			_colorAdvantagesByGem.Add(color.gemType, color);
		}

		// This runs as a coroutine because a URL-style path has to be downloaded over several
		// frames.
		StartCoroutine(LoadDB());
	}

	protected IEnumerator LoadDB()
	{
		string cfgFolder = Game.configController.GetConfigFolderPath();
		string path = Path.Combine(cfgFolder, _dbFilename);

		string json = string.Empty;
		// A path containing "://" is fetched with WWW, and the coroutine yields until the download
		// completes; any other path is read synchronously from disk.
		if (path.Contains("://")) {
			WWW data = new WWW(path);
			yield return data;
			json = data.text;
		} else {
			json = File.ReadAllText(path);
		}
	
		// The three loops below walk _database.players in file order, so "first" lookups follow
		// the JSON order.
		_database = JsonUtility.FromJson<PlayerInfoCollection>(json);

		// Hash all of the players by index
		foreach(PlayerInfo p in _database.players)
		{
			// A duplicate index is logged with both names and skipped for this map only; the
			// player is still added to the rarity and position lists below.
			if (_playersByIdx.ContainsKey(p._idx))
			{
				Debug.LogError("Player index already taken. Idx: " + p._idx + ". Used by " + p._firstName + " " + p._lastName + " AND " + _playersByIdx[p._idx]._firstName + " " + _playersByIdx[p._idx]._lastName);
			}
			else
			{
				_playersByIdx.Add(p._idx, p);
			}

			// Also hash by rarity
			if (!_playersByCardRarity.ContainsKey(p._cardRarity))
			{
				_playersByCardRarity.Add(p._cardRarity, new List<PlayerInfo>());
			}

			_playersByCardRarity[p._cardRarity].Add(p);

			// Also hash by position
			if (!_playersByPos.ContainsKey(p._posType))
			{
				_playersByPos.Add(p._posType, new List<PlayerInfo>());
			}

			_playersByPos[p._posType].Add(p);
		}

		// Only now is it valid to call the lookups.
		_isLoaded = true;
	}

	public PlayerInfo GetPlayerByIdx(int idx)
	{
		if (_playersByIdx.ContainsKey(idx))
		{
			return _playersByIdx[idx];
		}

		return null;
	}

	public bool HasPlayerIdx(int idx)
	{
		return _playersByIdx.ContainsKey(idx);
	}

	public PlayerInfo GetRandomPlayerByCardRarity(int rarity)
	{
		// Random.Range with int arguments excludes its maximum, so the pick is uniform over
		// 0..Count-1. Unlike the gem-type variants, this pick can return retired players.
		if (_playersByCardRarity.ContainsKey(rarity) && _playersByCardRarity[rarity].Count > 0)
		{
			return _playersByCardRarity[rarity][Random.Range(0, _playersByCardRarity[rarity].Count)];
		}

		// Fall back to the default player
		return _playersByIdx[_defaultPlayerIdx];
	}

	public PlayerInfo GetPlayerOfPos(PlayerInfo.ePosType pos)
	{
		// Returns the earliest-loaded player for the position.
		if (_playersByPos.ContainsKey(pos))
		{
			return _playersByPos[pos][0];
		}

		return null;
	}

	public PlayerInfo GetPlayerOfPosAndRarity(PlayerInfo.ePosType pos, int rarity)
	{
		if (_playersByPos.ContainsKey(pos))
		{
			// List.Find returns null when no player of that position has the rarity.
			return _playersByPos[pos].Find(p => p._cardRarity == rarity);
		}

		return null;
	}

	public PlayerInfo GetPlayerOfPosRarityAndGemtype(PlayerInfo.ePosType pos, int rarity, eGemType gemType)
	{
		if (_playersByPos.ContainsKey(pos))
		{
			return _playersByPos[pos].Find(p => p._cardRarity == rarity && p._gemType == gemType);
		}

		return null;
	}
	
	public PlayerInfo GetRandomPlayerOfPosRarityAndGemtype(PlayerInfo.ePosType pos, int rarity, eGemType gemType)
	{
		if (_playersByPos.ContainsKey(pos))
		{
			// Retired players are excluded, and one of the remaining matches is picked at random.
			List<PlayerInfo> players = _playersByPos[pos].FindAll(p => p._cardRarity == rarity && p._gemType == gemType && p._retired == false);

			if (players.Count > 0)
			{
				return players[UnityEngine.Random.Range(0, players.Count)];
			}
		}

		return null;
	}

	public PlayerInfo GetRandomPlayerOfPosRarityAndAvailableGemtypes(PlayerInfo.ePosType pos, int rarity, List<eGemType> unassignedGemTypes)
	{
		if (_playersByPos.ContainsKey(pos))
		{
			// A player qualifies when its gem type appears anywhere in unassignedGemTypes; an
			// empty list matches nobody and yields null.
			List<PlayerInfo> players = _playersByPos[pos].FindAll(p => p._cardRarity == rarity && p._retired == false && unassignedGemTypes.Exists(x => x == p._gemType));

			if (players.Count > 0)
			{
				return players[UnityEngine.Random.Range(0, players.Count)];
			}
		}

		return null;
	}

	public UpgradeInfo GetUpgradeCardInfo(int cardType, int level)
	{
		// An out-of-range card type gets the all-ones default, the same as an empty level table.
		if (cardType < 0 || cardType >= _upgradeInfoByCardType.Count)
		{
			return new UpgradeInfo();
		}

		// Levels past the list end reuse the last entry.
		return _upgradeInfoByCardType[cardType].GetInfoForLevel(level);
	}

	public bool isLoaded
	{
		get { return _isLoaded; }
	}

	/// <summary>
	/// Only the attacker's entry is consulted. For example, if attackGemType's strongVs equals
	/// attackedGemType, the result is 1.2; a gem with no entry, or no match, gives 1.0.
	/// </summary>
	public float GetColorAdvantageMult(eGemType attackGemType, eGemType attackedGemType)
	{
		// First see if the attacking player has an advantage/disadvantage
		if (_colorAdvantagesByGem.ContainsKey(attackGemType))
		{
			if (_colorAdvantagesByGem[attackGemType].strongVs == attackedGemType)
			{
				return COLOR_ADVANTAGE_MULT;
			}
			else if (_colorAdvantagesByGem[attackGemType].weakVs == attackedGemType)
			{
				return COLOR_DISADVANTAGE_MULT;
			}
		}

		// Default
		return 1.0f;
	}

	public int numPlayers
	{
		// Counts unique indices only, so duplicates skipped during loading are not included.
		get { return _playersByIdx.Count; }
	}
}

[System.Serializable]
public class RosterInfo
{
	public int idx = 0;
	public int level;

	public int attackCooldown = 1;

	public float attackScale = 1.0f;
	public float healthScale = 1.0f;
	public float defenseScale = 1.0f;

	public PlayerInfo.ePosType pos = PlayerInfo.ePosType.C;

	/// <summary>
	/// These stay at -1 until updateRef sets all three together.
	/// </summary>
	public int __mapScheduleId = -1;
	public int __gameId = -1;
	public bool __isPlayoffGame = false;

	/// <summary>
	/// MemberwiseClone is shallow, but every field here is a value type, so the copy is fully
	/// independent.
	/// </summary>
	public RosterInfo Clone()
	{
		return (RosterInfo) this.MemberwiseClone();
	}

	public void updateRef(int mapScheduleId, int gameId, bool isPlayoff)
	{
		__mapScheduleId = mapScheduleId;
		__gameId = gameId;
		__isPlayoffGame = isPlayoff;
	}
}

[System.Serializable]
public class RosterInfoExtTable
{
	public List<RosterInfo> list;
}

[System.Serializable]
public class PlayerInfo
{
	public int _idx = 0;

	/// <summary>
	/// The effective stats add the serialized boosts to the base values computed by InitValues.
	/// </summary>
	public float attack {
		get { return _attack + _attackBoost; }
	}
	public float health {
		get { return _health + _healthBoost; }
	}
	public float defense {
		get { return _defense + _defenseBoost; }

		// The setter writes the base value while the getter adds _defenseBoost, so reading back
		// after a set returns the value plus the boost.
		set { _defense = value; }
	}

	public string _firstName = "Connor";
	public string _lastName = "McDavid";
	public string _teamName = "TEAM";

	public int healthBoost {
		get { return _healthBoost; }
		set { this._healthBoost = value; }
	}
	public int attackBoost {
		get { return _attackBoost; }
		set { this._attackBoost = value; }
	}
	public int defenseBoost {
		get { return _defenseBoost; }
		set { this._defenseBoost = value; }
	}

	public float coolDown {
		get { return _coolDown; }
		set { this._coolDown = value; }
	}
	/// <summary>
	/// Read-only; the value is assigned only by InitValues.
	/// </summary>
	public float powerupCoolDown {
		get { return _powerupCoolDown; }
	}
	public int powerupAmt {
		get { return _powerupAmt; }
		set { this._powerupAmt = value; }
	}
	public int powerupValue {
		get { return _powerupValue; }
		set { this._powerupValue = value; }
	}
	public enum eAttackType
	{
		Damage,
		Delay
	}

	public enum eBoostType
	{
		None,
		Attack,
		Defense,
		Health
	}

	public int _overallRating = 50;
	public eGemType _gemType = eGemType.Defense;

	public int _level = 0;
	public int _maxLevel = 100;

	public int _minHealth = 35;
	public int _maxHealth = 500;
	public int _maxHealthLevel = 100;

	public int _minAttack = 35;
	public int _maxAttack = 25;
	public int _maxAttackLevel = 100;

	public int _minCoolDown = 1;
	public int _maxCoolDown = 6;
	public int _maxCoolDownLevel = 100;

	public int _minPowerupCoolDown = 7;
	public int _maxPowerupCoolDown = 7;
	public int _maxPowerupCoolDownLevel = 100;

	public int _minPowerupAmt = 3;
	public int _maxPowerupAmt = 6;
	public int _maxPowerupAmtLevel = 10;

	public int _minPowerupValue = 3;
	public int _maxPowerupValue = 6;
	public int _maxPowerupValueLevel = 10;

	public float _minDefense = 1.0f;
	public float _maxDefense = 5f;
	public int _maxDefenseLevel = 10;

	public string _shoots = "L";

	public float _defense = 1.0f;
	
	public ePosType _posType;
	/// <summary>
	/// Protected without SerializeField, so JsonUtility neither reads nor writes it; it is set only
	/// through currentPosType.
	/// </summary>
	protected ePosType _currentPosType;
	public ePowerupType _currentPowerupType;
	public ePowerupType _powerupType;
	protected int _powerupAmt = 3;

	/// <summary>
	/// GetAbsLevel accepts rarities 0 through 3 and treats any other value as an error.
	/// </summary>
	public int _cardRarity;
	public enum ePosType
	{
		C = 0, 
		LW,
		RW,
		LD,
		RD,
		G
	}

	public enum ePowerupType
	{
		AddColor = 0,
		Buff,
		Debuff,
		BoardDefense,
		AddAttackCounter,
		KillOpponent,
		AttackNow,
		AddPucks,
		AddEnergy,
		BoardShuffle,
		ExplodeGems,
		ExplodeRow,
		ExplodeColumn,
		BoostSniperAttack,
		BoostSniperDefence,
		BoostSniperEnergy,
		BoostPuckHandlingAttack,
		BoostPuckHandlingDefence,
		BoostPuckHandlingEnergy,
		BoostPassingAttack,
		BoostPassingDefence,
		BoostPassingEnergy,
		BoostDefenseAttack,
		BoostDefenseDefence,
		BoostDefenseEnergy,
		BoostToughnessAttack,
		BoostToughnessDefence,
		BoostToughnessEnergy,
	};
	
	public int _number;
	
	// Stats
	public float _health = 0;
	public float _attack = 0;
	/// <summary>
	/// These protected stats are not serialized; InitValues computes them from the level.
	/// </summary>
	protected float _coolDown = 0;
	protected float _powerupCoolDown = 0;
	protected int _powerupValue = 0;

	// Used by the Goalie to specify its stats bonus to other Gem members
	[SerializeField] private int _healthBoost	= 0;
	/// <summary>
	/// Private with SerializeField, so JSON can supply these values; ClearBoosts sets them back to
	/// zero.
	/// </summary>
	[SerializeField] private int _attackBoost	= 0;
	[SerializeField] private int _defenseBoost	= 0;

	// Boosts for visual/profile display
	[SerializeField] private eBoostType _boostedAttribute = eBoostType.None;
	/// <summary>
	/// Cached by SetBoostValues, which the display getters call on every access.
	/// </summary>
	[SerializeField] private int _boostedStrength = 0;

	// Player model
	public int _headModel;
	public int _hairStyle;
	public int _hairColor;
	public int _eyebrowColor;
	public int _facialHairModel;
	public int _facialHairColor;
	public int _skinTone;
	public int _eyeColor;

	public bool _retired = false;

	public static PlayerInfo CreateFromJSON(string jsonString)
	{
		return JsonUtility.FromJson<PlayerInfo>(jsonString);
	}

	/// <summary>
	/// Maps level across 0..levelMax-1 onto min..max. For example, min 35, max 500 and levelMax 100
	/// give 35 at level 0 and 500 at level 99.
	/// </summary>
	public float CalcStatValue(int min, int max, int level, int levelMax)
	{
        float maxLevelIndex = (float)(levelMax - 1);
        float newTarget =  MathUtil.LerpBetween(min, max, 0.0f, maxLevelIndex, (float)level);
        return newTarget;
    }

	// Health: _minHealth through _maxHealth from 0-100
	// Attack: _minAttack through _maxAttack from 0-100
	// Def: _minDefense per _health from 0-100
	// CD: _minCoolDown through _maxCoolDown from 0-100
	// Powerup CD: _minPowerupCooldown through _maxPowerupCooldown from 0-100

	public void InitValues(float attackScale = 1.0f, float healthScale = 1.0f, float defenseScale = 1.0f)
	{
		// Health must be computed before defense, because defense is floor(_minDefense * health) *
		// defenseScale. For example, _minDefense 1.0, health 200 and a scale of 0.5 give 100.
		// _maxDefense and _maxDefenseLevel play no part here.
		_attack = Mathf.FloorToInt(CalcStatValue(_minAttack, _maxAttack, _level, _maxAttackLevel) * attackScale);
		_health = Mathf.FloorToInt(CalcStatValue(_minHealth, _maxHealth, _level, _maxHealthLevel) * healthScale);
        this._defense = Mathf.FloorToInt(this._minDefense * this._health) * defenseScale;

        // How long until we can attack our opponent
		_coolDown = CalcStatValue(_minCoolDown, _maxCoolDown, _level, _maxCoolDownLevel);

		// How many turns until we can use our powerup
		_powerupCoolDown = CalcStatValue(_minPowerupCoolDown, _maxPowerupCoolDown, _level, _maxPowerupCoolDownLevel);

		_powerupAmt = Mathf.FloorToInt(CalcStatValue(_minPowerupAmt, _maxPowerupAmt, _level, _maxPowerupAmtLevel));

		_powerupValue = Mathf.FloorToInt(CalcStatValue(_minPowerupValue, _maxPowerupValue, _level, _maxPowerupValueLevel));
	}

	/// <summary>
	/// Previews the stats for _level + 1 with all scales fixed at 1, so roster scale factors are
	/// ignored, and no field is changed. Callers read the results by the keys "level", "attack",
	/// "defence" and "health".
	/// </summary>
	public Dictionary<string, float> GetUpgradeValues()
	{
		float attackScale = 1.0f;
		float healthScale = 1.0f;
		float defenseScale = 1.0f;

		// Use level + 1, as the player will be upgraded 1 level when done training
		int newLevel = _level + 1;

		int nextHealthValue = Mathf.FloorToInt(CalcStatValue(_minHealth, _maxHealth, newLevel, _maxHealthLevel) * healthScale);
		int nextDefenseValue = Mathf.FloorToInt(_minDefense * nextHealthValue);

		Dictionary<string, float> upgradeValues = new Dictionary<string, float>();
		upgradeValues.Add("level", (float)newLevel);
		upgradeValues.Add("attack", (float)Mathf.FloorToInt(CalcStatValue(_minAttack, _maxAttack, newLevel, _maxAttackLevel) * attackScale));
		upgradeValues.Add("defence", (float) nextDefenseValue );
		upgradeValues.Add("health", nextHealthValue);

		return upgradeValues;
	}
	
	public PlayerInfo Clone()
	{
		return (PlayerInfo) this.MemberwiseClone();
	}

	public bool IsForward()
	{
		return PlayerInfo.IsPosForward(this._posType);
	}
	
	public bool IsDefense()
	{
		return PlayerInfo.IsPosDefense(this._posType);
	}
	
	public bool IsGoalie()
	{
		return PlayerInfo.IsPosGoalie(this._posType);
	}

	/// <summary>
	/// Only a goalie whose powerupValue equals the gem type's integer value gives a multiplier,
	/// which is the interpolated powerup-amount range divided by 100; for example, 110 gives 1.1.
	/// Every other case returns 1.0. The defense and health variants below reuse the cooldown
	/// ranges in the same way.
	/// </summary>
	public float GetGoalieAttackMultForTeammate(eGemType gemType)
	{
		if (IsGoalie() && powerupValue >= 0 && (int)gemType == powerupValue)
		{
			return CalcStatValue(_minPowerupAmt, _maxPowerupAmt, _level, _maxPowerupAmtLevel)/100f;
		}
		
		return 1.0f;
	}
	
	public float GetGoalieDefenseMultForTeammate(eGemType gemType)
	{
		if (IsGoalie() && powerupValue >= 0 && (int)gemType == powerupValue)
		{
			return CalcStatValue(_minCoolDown, _maxCoolDown, _level, _maxCoolDownLevel)/100f;
		}
		
		return 1.0f;
	}
	
	public float GetGoalieHealthMultForTeammate(eGemType gemType)
	{
		if (IsGoalie() && powerupValue >= 0 && (int)gemType == powerupValue)
		{
			return CalcStatValue(_minPowerupCoolDown, _maxPowerupCoolDown, _level, _maxPowerupCoolDownLevel)/100f;
		}
		
		return 1.0f;
	}

	/// <summary>
	/// Turns a multiplier into a percentage change: 1.1 gives 10, 1.0 gives 0 and 0.9 gives -10.
	/// Math.Round rounds halves to the nearest even number.
	/// </summary>
	public int GetConvertedBoostValue(float boost)
	{
		float convertedValue = (boost * 100f) - 100f;
		return (int)System.Math.Round(convertedValue);
	}

	public void SetBoostValues()
	{
		// The gem type comes from _minPowerupValue, while the multiplier methods compare it
		// against _powerupValue, so a boost shows only when the two agree. Attack takes priority
		// over defense, and defense over health. When none is positive, the cached values are left
		// as they were.
		eGemType gemType = (eGemType)_minPowerupValue;
		int attackBoost = GetConvertedBoostValue(GetGoalieAttackMultForTeammate(gemType));
		int defenseBoost = GetConvertedBoostValue(GetGoalieDefenseMultForTeammate(gemType));
		int healthBoost = GetConvertedBoostValue(GetGoalieHealthMultForTeammate(gemType));

		if (attackBoost > 0)
		{
			_boostedAttribute = eBoostType.Attack;
			_boostedStrength = attackBoost;
		}
		else if (defenseBoost > 0)
		{
			_boostedAttribute = eBoostType.Defense;
			_boostedStrength = defenseBoost;
		}
		else if (healthBoost > 0)
		{
			_boostedAttribute = eBoostType.Health;
			_boostedStrength = healthBoost;
		}
	}

	// Clears boosts for dispalying existing values, and selecting new ones
	public void ClearBoosts()
	{
		// Only the additive boosts are reset; the cached display boost is untouched.
		this.attackBoost = 0;
		this.defenseBoost = 0;
		this.healthBoost = 0;
	}

	public eBoostType boostedAttribute
	{
		get 
		{ 
			// Recomputed on every read, so the value always reflects the current level and powerup
			// fields.
			SetBoostValues();
			return _boostedAttribute;
		}
	}

	public int boostedStrength { get {
			SetBoostValues();
			return _boostedStrength;
		}
	}




	/// <summary>
	/// The player's own category decides which slots it fits. All six ePosType values fall into one
	/// of the three categories, so false comes back only for a value outside the enum.
	/// </summary>
	public bool FitsPosition(ePosType posType)
	{
		// Forwards, defenseman, and goalies can only be added to appropriate positions
		if (this.IsForward())
		{
			return IsPosForward(posType);
		}
		else if (this.IsDefense())
		{
			return IsPosDefense(posType);
		}
		else if (this.IsGoalie())
		{
			return IsPosGoalie(posType);
		}

		// Should never hit this
		return false;
	}

	public static List<PlayerInfo.ePosType> GetForwardPositions()
	{
		// A new list is built on each call, so callers may change it freely.
		return new List<PlayerInfo.ePosType> {
			PlayerInfo.ePosType.C,
			PlayerInfo.ePosType.LW,
			PlayerInfo.ePosType.RW
		};
	}

	public static List<PlayerInfo.ePosType> GetDefensePositions()
	{
		return new List<PlayerInfo.ePosType> {
			PlayerInfo.ePosType.LD,
			PlayerInfo.ePosType.RD
		};
	}
	
	public static List<PlayerInfo.ePosType> GetGoaliePositions()
	{
		return new List<PlayerInfo.ePosType> {
			PlayerInfo.ePosType.G
		};
	}

	public static bool IsPosForward(PlayerInfo.ePosType posType)
	{
		return posType == ePosType.C || posType == ePosType.LW || posType == ePosType.RW;
	}

	public static bool IsPosDefense(PlayerInfo.ePosType posType)
	{
		return posType == ePosType.LD || posType == ePosType.RD;
	}
	
	public static bool IsPosGoalie(PlayerInfo.ePosType posType)
	{
		return posType == ePosType.G;
	}

	/// <summary>
	/// Kept separate from _posType, which is the player's native position used by the index and the
	/// fit checks.
	/// </summary>
	public ePosType currentPosType { get { return this._currentPosType; } set { this._currentPosType = value; } }
	public ePowerupType currentPowerupType { get { return this._currentPowerupType; } set { this._currentPowerupType = value; } }

	public eAttackType attackType
	{
		get 
		{ 
			// Defense-gem players delay the opponent, and every other gem type deals damage.
			if (this._gemType == eGemType.Defense)
			{
				return eAttackType.Delay;
			}

			return eAttackType.Damage;
		}
	}

	public int GetAbsLevel()
	{
		// Adds a rarity offset of 0, 2, 5 or 8 to the level; for example, a rarity-2 player at
		// level 3 returns 8. Any other rarity is logged and returns 0.
		switch (_cardRarity)
		{
		case 0: // Basic
			return _level;
		case 1: // Silver
			return _level+2;
		case 2: // Gold
			return _level+5;
		case 3:
			return _level+8;
		default:
			Debug.LogError("GetAbsLevel - got invalid _cardRarity " + _cardRarity + " for player with id " + this._lastName);
			return 0;
		}
	}

	public bool HasRetired
	{
		get { return this._retired; }
	}
	
}

/// <summary>
/// Equality and hash both use _idx only, so HashSet and Distinct collapse records that share an
/// index.
/// </summary>
class PlayerInfoEqualityComparer : IEqualityComparer<PlayerInfo>
{
	public bool Equals(PlayerInfo x, PlayerInfo y)
	{
		return x._idx == y._idx;
	}
	
	public int GetHashCode(PlayerInfo obj)
	{
		return obj._idx;
	}
}
