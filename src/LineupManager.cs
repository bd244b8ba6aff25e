/*
 * Scores a hockey lineup by "synergy" and suggests one swap of a lineup player for a standby
 * roster player that raises that score. Start loads three JSON configs from the config folder: the
 * team-rule thresholds and factors, one score row per powerup, and a level-change table that is
 * flattened into a 2D array. A lineup's synergy is the sum of every player's teammate contribution
 * plus eight team-rule values. GetLineupSwapSuggestion reads the lineup and roster from
 * Game.userInfo and scores each same-role replacement against the current lineup. All three
 * loaders must have run before any scoring, because the scoring methods read the fields they fill.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Rule thresholds and factors read by JsonUtility from synergyBasicConfig.json, so field names
/// must match the JSON keys and missing keys stay 0. DetermineSynergyBasedOnTeamRules adds each
/// factor to the total as it is, so whether a "penalty" lowers the score depends on the sign
/// written in the config.
/// </summary>
[System.Serializable]
public class SynergyBasicConfig
{
    /// <summary>
    /// color saturation - threshold
    /// while have more than N gems of same color, every such gems has a penalty
    /// </summary>
    public int colorSaturationThreshold;

    /// <summary>
    /// color saturation - Factor
    /// </summary>
    public double colorSaturationPenaltyFactor;

    /// <summary>
    /// poweup saturation - threshold
    /// while have more than N gems of same color, every such gems has a penalty
    /// </summary>
    public int powerupSaturationThreshold;

    /// <summary>
    /// poweup saturation - Factor
    /// </summary>
    public double powerupSaturationPenaltyFactor;

    /// <summary>
    /// color deficiency - threshold
    /// while size of gems with variaty less than this, a penalty will applied per player
    /// </summary>
    public int colorDeficiencyThreshold;

    /// <summary>
    /// color deficiency - Factor
    /// </summary>
    public double colorDeficiencyPenaltyFactor;

    /// <summary>
    /// powerup - missing color give penalty factor
    /// </summary>
    public double missingColorRecipientPenaltyFactor;

    /// <summary>
    /// color Giver - missing power up give penalty factor
    /// </summary>
    public double missingColorGiverPenaltyFactor;

    /// <summary>
    /// color Giver - too many. threshold
    /// </summary>
    public int tooManyColorGiverThreshold;

    /// <summary>
    /// color Giver - too many. factor
    /// </summary>
    public double tooManyColorGiverPenaltyFactor;

    /// <summary>
    /// color Giver - concentrating -
    /// </summary>
    public int concentrateGivingThreshold;

    /// <summary>
    /// color Giver - concentrating - bonus. factor
    /// </summary>
    public double concentrateGivingBonusFactor;

    /// <summary>
    /// color Giver - concentrating - bonus. factor
    /// </summary>
    public double concentrateGivingExtraDefenseBonusFactor;

    public double colorDeficiencyShuffleBonusFactor;
}

/// <summary>
/// One score row per powerup. The powerUp string is matched against keys built in
/// DetermineSynergyContributedByAPlayer: the normalized powerup type name, or "AddColor_" plus the
/// target gem name for AddColor. The numeric fields are the scores added for each teammate with
/// that gem or powerup.
/// </summary>
[System.Serializable]
public class SynergyScoreConfig
{
    /// <summary>
    /// powerupType_giverGemType
    /// </summary>
    public string powerUp;

    /// <summary>
    /// Scores for a teammate's gem color, read by getSynergyFromTeamMateWithGem.
    /// </summary>
    public double defense;
    public double puckHandling;
    public double sniper;
    public double passing;
    public double toughness;

    /// <summary>
    /// Scores for a teammate's powerup, read by getSynergyFromTeamMateWithPowerup.
    /// </summary>
    public double boardDefense;
    public double addAttackCounter;
    public double killOpponent;

    public double attackNow;
    public double addPucks;
    public double addEnergy;
    public double boardShuffle;

    public double explodeGems;

    /// <summary>
    /// Scores for a teammate whose AddColor powerup targets the named gem color.
    /// </summary>
    public double addColor_Puck;
    public double addColor_Defense;
    public double addColor_PuckHandling;
    public double addColor_Sniper;
    public double addColor_Passing;
    public double addColor_Toughness;
    public double addColor_Heart;

    public double buff;
    public double debuff;

    /// <summary>
    /// Only the five gem cases listed return a field; Puck and any other gem type fall through to
    /// 0.
    /// </summary>
    public double getSynergyFromTeamMateWithGem(eGemType type)
    {
        switch (type)
        {
            case eGemType.Defense:
                return defense;
            case eGemType.PuckHandling:
                return puckHandling;
            case eGemType.Sniper:
                return sniper;
            case eGemType.Passing:
                return passing;
            case eGemType.Toughness:
                return toughness;

        }

        return 0;
    }

    /// <summary>
    /// Maps a teammate's powerup to its field; all three explode variants share explodeGems, so no
    /// normalization is needed before calling.
    /// </summary>
    public double getSynergyFromTeamMateWithPowerup(PlayerInfo.ePowerupType powerType, eGemType gemType, int powerupValue)
    {
        switch (powerType)
        {
            case PlayerInfo.ePowerupType.BoardDefense:
                return boardDefense;

            case PlayerInfo.ePowerupType.AddAttackCounter:
                return addAttackCounter;

            case PlayerInfo.ePowerupType.KillOpponent:
                {
                    return killOpponent;
                }

            case PlayerInfo.ePowerupType.AttackNow:
                {
                    return attackNow;
                }

            case PlayerInfo.ePowerupType.AddPucks:
                {
                    return addPucks;
                }

            case PlayerInfo.ePowerupType.AddEnergy:
                {
                    return addEnergy;
                }

            case PlayerInfo.ePowerupType.BoardShuffle:
                {
                    return boardShuffle;
                }
            case PlayerInfo.ePowerupType.ExplodeGems:
            case PlayerInfo.ePowerupType.ExplodeRow:
            case PlayerInfo.ePowerupType.ExplodeColumn:
                {
                    return explodeGems;
                }

            case PlayerInfo.ePowerupType.AddColor:
                {
                     // A negative powerupValue means the giver targets its own gem type; otherwise
                     // the value is cast to eGemType. For example, value -1 on a Sniper player
                     // reads addColor_Sniper.
                     var newGemType = powerupValue < 0 ? gemType : (eGemType)powerupValue;

                    switch (newGemType)
                    {
                        case eGemType.Puck:
                            return addColor_Puck;

                        case eGemType.Defense:
                            return addColor_Defense;

                        case eGemType.PuckHandling:
                            return addColor_PuckHandling;

                        case eGemType.Sniper:
                            return addColor_Sniper;

                        case eGemType.Passing:
                            return addColor_Passing;

                        case eGemType.Toughness:
                            return addColor_Toughness;
                    }

                    // Leaves the outer switch so a target color without a case returns 0 below.
                    break;
                }


            case PlayerInfo.ePowerupType.Buff:
                return buff;

            case PlayerInfo.ePowerupType.Debuff:
                return debuff;

           
        }

        // Any powerup type without a case scores 0.
        return 0;
    }

    
};

/// <summary>
/// Wrapper needed because JsonUtility cannot parse a top-level JSON array; Load_SynergyScoreConfig
/// wraps the file text in {"list": ...} before parsing.
/// </summary>
[System.Serializable]
public class SynergyScoreConfigList
{
    public List<SynergyScoreConfig> list;
}


/// <summary>
/// One row per source absolute level `from`; to_N is the score added when a player of that level is
/// replaced by one of level N, for N from 0 to 12.
/// </summary>
[System.Serializable]
public class SynergyLevelDeltaScoreConfig
{
    public int from;
    public double to_0;
    public double to_1;
    public double to_2;
    public double to_3;
    public double to_4;
    public double to_5;
    public double to_6;
    public double to_7;
    public double to_8;
    public double to_9;
    public double to_10;
    public double to_11;
    public double to_12;

    /// <summary>
    /// Maps a target level to its field. Outside 0..12 it logs an error and returns 0, so a config
    /// with more than 13 rows fills the extra table columns with 0.
    /// </summary>
    public double getScoreOfTargetLevel(int to)
    {
        double ret = 0;
        switch(to)
        {
            case 0:
                ret = to_0;
                break;
            case 1:
                ret = to_1;
                break;
            case 2:
                ret = to_2;
                break;
            case 3:
                ret = to_3;
                break;
            case 4:
                ret = to_4;
                break;
            case 5:
                ret = to_5;
                break;
            case 6:
                ret = to_6;
                break;
            case 7:
                ret = to_7;
                break;
            case 8:
                ret = to_8;
                break;
            case 9:
                ret = to_9;
                break;
            case 10:
                ret = to_10;
                break;
            case 11:
                ret = to_11;
                break;
            case 12:
                ret = to_12;
                break;
            default:
                ret = 0;
                Debug.LogError("LevelDeltaScoreConfig - getValueOfProperty of unexperted property to_" + to);
                break;
        }

        return ret;
    }
};

[System.Serializable]
public class SynergyLevelDeltaScoreConfigList
{
    public List<SynergyLevelDeltaScoreConfig> list;
}


public class LineupManager : MonoBehaviour
{
    
    /// <summary>
    /// Filled by Start from JSON; read by the scoring methods on every suggestion.
    /// </summary>
    private SynergyBasicConfig _synergyBasicConfig;
    private SynergyScoreConfigList _synergyScoreConfig;
    private SynergyLevelDeltaScoreConfigList _synergyLevelDeltaScoreConfig;
    /// <summary>
    /// Indexed [fromLevel, toLevel]; square, sized by the number of rows in the level-delta config.
    /// </summary>
    private double[,] _synergyLevelDeltaScoreTable;

    private bool _debugMode = false;

    // Use this for initialization
    void Start () {
        // All three loads are synchronous, so every config is in place once Start returns.
        Load_SynergyBaseConfig();
        Load_SynergyScoreConfig();
        Load_LevelDeltaScoreConfig();
    }

    public bool debugMode
    {
        get { return _debugMode; }
        set { _debugMode = value; }
    }

    /// <summary>
    /// Returns null if lineup, roster, standbys or current synergy are missing, or if no swap
    /// improves the score. Lineup players are tried from lowest to highest teammate contribution.
    /// For each one, every standby of the same role is scored as new lineup synergy plus the
    /// level-change delta, and that sum is compared against the current lineup synergy alone. The
    /// method returns at the first lineup player with any improving candidate, so a small gain for
    /// a weak player wins over a larger gain for a stronger one.
    /// </summary>
    public LineupSwapSuggestion GetLineupSwapSuggestion()
    {
        var curLineup = Game.userInfo.lineup;
        var roster = Game.userInfo.roster;

        if (curLineup == null || roster == null)
            return null;

        var standbys = DetermineStandbyPlayers(roster, curLineup);

        if (standbys == null)
            return null;

        var currSynergyInfo = DetermineSynergyOfALineup(curLineup);

        if (currSynergyInfo == null || currSynergyInfo.perTeamMatesContributions == null)
            return null;

        Debug.Log("GetLineupSwapSuggestion - Current Lineup synergy: " + currSynergyInfo);

        // Starts at 0, so a candidate must also score above 0 even when the current total is
        // negative.
        double maximumSynergy = 0;
        PlayerInfo bestSwapIn = null;
        LineupSynergyInfo resultLineupSynergyInfo = null;

        // OrderBy sorts ascending by contribution, so the weakest contributor is tried first.
        foreach (var middlePlayerInfo in currSynergyInfo.perTeamMatesContributions.OrderBy(key => key.Value))
        {
            var outPlayer = middlePlayerInfo.Key;
            Debug.Log("GetLineupSwapSuggestion - Look for swap from player " + outPlayer._lastName + "[" + outPlayer._level + "] with synergy " + middlePlayerInfo.Value);

            foreach (var inPlayer in standbys)
            {
                if (IsSuitableReplacement(outPlayer, inPlayer))
                {
                    var newLineup = FormNewLineup(curLineup, outPlayer, inPlayer);
                    var newLineupSynergyInfo = DetermineSynergyOfALineup(newLineup);
                    double delteLevelScore = DetermineImpactOfLevelChange(from: outPlayer, to : inPlayer);

                    var totalSwappedContribution = newLineupSynergyInfo.totalSynergy + delteLevelScore;

                    Debug.Log("GetLineupSwapSuggestion --- standby " + inPlayer._lastName + "[" + inPlayer.GetAbsLevel() + "] 's contribution: " + totalSwappedContribution
                              + " = LVL: " + delteLevelScore + " + LINEUP: " + newLineupSynergyInfo.totalSynergy + "\nLineup summary " + newLineupSynergyInfo);

                    // Keeps the best standby for this lineup player. Example: current total 10;
                    // standby A scores 9 + 2 = 11 and is taken; standby B scores 10.5 + 0, which
                    // is not above 11, so A stays.
                    if (totalSwappedContribution > currSynergyInfo.totalSynergy && totalSwappedContribution > maximumSynergy)
                    {
                        maximumSynergy = totalSwappedContribution;
                        bestSwapIn = inPlayer;
                        resultLineupSynergyInfo = newLineupSynergyInfo;
                        Debug.Log("GetLineupSwapSuggestion --- standby " + inPlayer._lastName + " -> *** 1st choice  ***");
                    }

                }
                else
                {
                    Debug.Log("GetLineupSwapSuggestion --- standby " + inPlayer._lastName + " -> Not Suitable");
                }
            }

            // Checked only after every standby has been tried for this lineup player.
            if (bestSwapIn != null)
            {
                return new LineupSwapSuggestion(currSynergyInfo, resultLineupSynergyInfo, outPlayer, bestSwapIn);
            }

        }


        return null;
    }

    /// <summary>
    /// Copies the lineup with order preserved, putting swapIn wherever an entry's _idx matches
    /// swapOut's; returns null if either player is null.
    /// </summary>
    List<PlayerInfo> FormNewLineup(List<PlayerInfo> lineup, PlayerInfo swapOut, PlayerInfo swapIn)
    {
        if (swapOut == null || swapIn == null)
            return null;

        var newLineup = new List<PlayerInfo>();

        foreach (var player in lineup)
        {
            if (player._idx == swapOut._idx)
                newLineup.Add(swapIn);
            else
                newLineup.Add(player);
        }

        return newLineup;
    }

    /// <summary>
    /// A replacement must play the same role: defense for defense, forward for forward, goalie for
    /// goalie.
    /// </summary>
    bool IsSuitableReplacement(PlayerInfo from, PlayerInfo to)
    {
        if (from.IsDefense() && to.IsDefense())
            return true;

        if (from.IsForward() && to.IsForward())
            return true;

        if (from.IsGoalie() && to.IsGoalie())
            return true;

        return false;
    }


    /// <summary>
    /// Standbys are roster players not in the lineup, compared with PlayerInfoEqualityComparer.
    /// Returns null if either input is empty or no standby remains.
    /// </summary>
    List<PlayerInfo> DetermineStandbyPlayers(List<PlayerInfo> roster, List<PlayerInfo> lineup)
    {
        if (lineup == null || roster == null || lineup.Count == 0 || roster.Count == 0)
        {
            Debug.LogError("DetermineStandbyPlayers - Empty lineup or roster");
            return null;
        }

        List<PlayerInfo> standbyPlayer = Game.userInfo.roster.Except(lineup, new PlayerInfoEqualityComparer()).ToList();

        if (standbyPlayer == null || standbyPlayer.Count == 0)
        {
            Debug.LogWarning("DetermineStandbyPlayers - No standby to swap players");
            return null;
        }

        return standbyPlayer;

    }

    /// <summary>
    /// Each player's contribution is stored under its PlayerInfo key, and Dictionary.Add throws if
    /// the same key appears twice. totalSynergy is the teammate total plus the team-rule total.
    /// </summary>
    public LineupSynergyInfo DetermineSynergyOfALineup(List<PlayerInfo> lineup)
    {
        var synergy = new LineupSynergyInfo();

        synergy.perTeamMatesContributions = new Dictionary<PlayerInfo, double>();
        foreach (var player in lineup)
        {
            var teamMatecontribution = DetermineSynergyContributedByAPlayer(player, lineup);
            synergy.perTeamMatesContributions.Add(player, teamMatecontribution);
            synergy.totalTeamMatesContribution += teamMatecontribution;
        }

        synergy.perTeamRulesContributions = DetermineSynergyBasedOnTeamRules(lineup);
        foreach (var contribution in synergy.perTeamRulesContributions)
        {
            synergy.totalTeamRulesContribution += contribution.Value;
        }

        synergy.totalSynergy = synergy.totalTeamMatesContribution + synergy.totalTeamRulesContribution;

        return synergy;
    }

    /// <summary>
    /// Computes the eight team-rule values. Every value is added as a positive-signed sum of config
    /// factors, and all eight keys are always present, even when a value is 0.
    /// </summary>
    Dictionary<string, double>  DetermineSynergyBasedOnTeamRules(List<PlayerInfo> lineup)
    {
        var result = new Dictionary<string, double>();

        // Number of lineup players per gem color.
        var colorStat = new Dictionary<eGemType, int>();
        foreach (var player in lineup)
        {
            eGemType gemType = player._gemType;
            if (colorStat.ContainsKey(gemType))
            {
                colorStat[gemType] += 1;
            }
            else
            {
                colorStat[gemType] = 1;
            }
        }

        // Number of players per powerup, with the explode variants counted as one type.
        var powerupStat = new Dictionary<PlayerInfo.ePowerupType, int>();
        foreach (var player in lineup)
        {
            var powerUpType = NormalizePowerUpType(player._powerupType);
            if (powerupStat.ContainsKey(powerUpType))
            {
                powerupStat[powerUpType] += 1;
            }
            else
            {
                powerupStat[powerUpType] = 1;
            }
        }

        // Rule 1: each color's count above the threshold is multiplied by the factor. Example:
        // threshold 2, factor -1, four Sniper players gives an excess of 2, so -2.
        double colorSaturationImpact = 0;
        foreach (var colorInfo in colorStat)
        {
            //
            // check saturation rule
            //
            var excessFromSatThreshold = colorStat[colorInfo.Key] - _synergyBasicConfig.colorSaturationThreshold;
            if (excessFromSatThreshold > 0)
                colorSaturationImpact += _synergyBasicConfig.colorSaturationPenaltyFactor * excessFromSatThreshold;
        }

        // Rule 2: the same excess-times-factor calculation over powerup counts.
        double powerupSaturationImpact = 0;
        foreach (var powerupInfo in powerupStat)
        {
            //
            // check saturation rule
            //
            var excessFromSatThreshold = powerupStat[powerupInfo.Key] - _synergyBasicConfig.powerupSaturationThreshold;
            if (excessFromSatThreshold > 0)
                powerupSaturationImpact += _synergyBasicConfig.powerupSaturationPenaltyFactor * excessFromSatThreshold;
        }

        double colorDeficiencyImpact = 0;
        // Rule 3: the factor is applied once when fewer distinct colors than the threshold appear.
        if (colorStat.Count < _synergyBasicConfig.colorDeficiencyThreshold)
        {
            colorDeficiencyImpact = _synergyBasicConfig.colorDeficiencyPenaltyFactor;
        }


        // Rule 4: the factor is added once per AddColor giver whose target color no lineup player
        // carries. A giver with a negative value targets its own gem, which it carries itself, so
        // only explicit targets can trigger this rule.
        double missingColorRecipientImpact = 0;
        foreach (var powerupInfo in lineup)
        {
            if (powerupInfo._powerupType == PlayerInfo.ePowerupType.AddColor)
            {

                var recipientGemType = powerupInfo.powerupValue < 0 ? powerupInfo._gemType : (eGemType)powerupInfo.powerupValue;

                // for each player, that has such powerup that give specific color - look for player with the relvant gem, and check if we found
                bool bFound = false;
                foreach (var player in lineup)
                {
                    if (player._gemType == recipientGemType)
                    {
                        bFound = true;
                    }
                }

                if (!bFound)
                {
                    // not able to find relevant color 
                    missingColorRecipientImpact += _synergyBasicConfig.missingColorRecipientPenaltyFactor;
                }

            }
        }

        // Rule 5: the factor is added for each non-goalie, non-giver player whose gem color no
        // AddColor giver in the lineup targets.
        double missingColorGiverImpact = 0;
        foreach (var playerInfo in lineup)
        {
            if (playerInfo.IsGoalie() || (playerInfo._powerupType == PlayerInfo.ePowerupType.AddColor))
                continue;

            var colorGemType = playerInfo._gemType;
            bool bFound = false;
            foreach (var player in lineup)
            {
                if (player._powerupType == PlayerInfo.ePowerupType.AddColor)
                {

                    var tempGemType = player.powerupValue < 0 ? player._gemType : (eGemType)player.powerupValue;
                    // for each player, that has such powerup that give specific color - look for player with the relvant gem, and check if we found
                    if (tempGemType == colorGemType)
                    {
                        bFound = true;
                    }
                }
            }

            if (!bFound)
            {
                // not able to find relevant color 
                missingColorGiverImpact += _synergyBasicConfig.missingColorGiverPenaltyFactor;
            }
        }

        // Rule 6: givers above the threshold times the factor. Example: threshold 1, three givers,
        // factor -0.5 gives -1.0.
        double tooManyColorGiverImpact = 0;
        var colorGiverCount = 0;
        foreach (var player in lineup)
        {
            if (player._powerupType == PlayerInfo.ePowerupType.AddColor)
            {
                colorGiverCount++;
            }
        }

        if (colorGiverCount > _synergyBasicConfig.tooManyColorGiverThreshold)
        {
            tooManyColorGiverImpact = (colorGiverCount - _synergyBasicConfig.tooManyColorGiverThreshold) * _synergyBasicConfig.tooManyColorGiverPenaltyFactor;
        }
         
        // Rule 7: AddEnergy and AddPucks each add the bonus once when their count exceeds the
        // threshold; per AddColor target color, the excess over the threshold times the bonus is
        // added.
        double concentrateGivingImpact = 0;
        var countAddEnergy = 0;
        var countAddPuck = 0;
        var countAddSpecificColor = new Dictionary<eGemType, int>();

        foreach (var player in lineup)
        {
            if (player._powerupType == PlayerInfo.ePowerupType.AddEnergy)
            {
                countAddEnergy ++;
            }

            if (player._powerupType == PlayerInfo.ePowerupType.AddPucks)
            {
                countAddPuck++;
            }

            if (player._powerupType == PlayerInfo.ePowerupType.AddColor)
            {
                var recipientGemType = player.powerupValue < 0 ? player._gemType : (eGemType)player.powerupValue;
                if (countAddSpecificColor.ContainsKey(recipientGemType))
                {
                    countAddSpecificColor[recipientGemType] += 1;
                }
                else
                {
                    countAddSpecificColor[recipientGemType] = 1;
                }

            }
        }

        if (countAddEnergy > _synergyBasicConfig.concentrateGivingThreshold)
        {
            concentrateGivingImpact += _synergyBasicConfig.concentrateGivingBonusFactor;
        }
        if (countAddPuck > _synergyBasicConfig.concentrateGivingThreshold)
        {
            concentrateGivingImpact += _synergyBasicConfig.concentrateGivingBonusFactor;
        }

        foreach (var colorInfo in countAddSpecificColor)
        {
            //
            // check saturation rule
            //
            var excessFromSatThreshold = countAddSpecificColor[colorInfo.Key] - _synergyBasicConfig.concentrateGivingThreshold;
            if (excessFromSatThreshold > 0)
                concentrateGivingImpact += _synergyBasicConfig.concentrateGivingBonusFactor * excessFromSatThreshold;
        }

        double concentrateGivingExtraDefenseImpact = 0;
        // Rule 8 applies only when rule 7 produced a positive value.
        if (concentrateGivingImpact > 0)
        {
            foreach (var player in lineup)
            {
                // Each AddAttackCounter or BoardDefense player adds the extra bonus once, since a
                // player has a single powerup type.
                if (player._powerupType == PlayerInfo.ePowerupType.AddAttackCounter)
                {

                    concentrateGivingExtraDefenseImpact += _synergyBasicConfig.concentrateGivingExtraDefenseBonusFactor;
                }

                if (player._powerupType == PlayerInfo.ePowerupType.BoardDefense)
                {

                    concentrateGivingExtraDefenseImpact += _synergyBasicConfig.concentrateGivingExtraDefenseBonusFactor;
                }
            }
        }

        // These fixed labels are the keys that summaries of the rule contributions show.
        result.Add("Rule 1 - colorSaturationImpact", colorSaturationImpact);
        result.Add("Rule 2 - powerupSaturationImpact", powerupSaturationImpact);
        result.Add("Rule 3 - colorDeficiencyImpact", colorDeficiencyImpact);
        result.Add("Rule 4 - missingColorRecipientImpact", missingColorRecipientImpact);
        result.Add("Rule 5 - missingColorGiverImpact", missingColorGiverImpact);
        result.Add("Rule 6 - tooManyColorGiverImpact", tooManyColorGiverImpact);
        result.Add("Rule 7 - concentrateGivingImpact", concentrateGivingImpact);
        result.Add("Rule 8 - concentrateGivingExtraDefenseImpact", concentrateGivingExtraDefenseImpact);
        return result;
    }


    /// <summary>
    /// Collapses ExplodeRow and ExplodeColumn into ExplodeGems so they share one config row and one
    /// saturation count; other types pass through unchanged.
    /// </summary>
    PlayerInfo.ePowerupType NormalizePowerUpType(PlayerInfo.ePowerupType type)
    {
        switch (type)
        {
            case PlayerInfo.ePowerupType.ExplodeGems:
            case PlayerInfo.ePowerupType.ExplodeRow:
            case PlayerInfo.ePowerupType.ExplodeColumn:
                return PlayerInfo.ePowerupType.ExplodeGems;

            default:
                break;
        }

        return type;
    }

    /// <summary>
    /// Builds the config key from the player's normalized powerup, takes the first row whose
    /// powerUp matches, and adds the gem score and powerup score for every other lineup entry,
    /// where "other" means a different _idx. Example: an "AddEnergy" row with sniper 1.5 and
    /// attackNow 2 gains 3.5 from a Sniper teammate with AttackNow. If no row matches, it logs an
    /// error and returns 0.
    /// </summary>
    double DetermineSynergyContributedByAPlayer(PlayerInfo player, List<PlayerInfo> lineup)
    {
        double totalContribute = 0;
        string key = string.Empty;
        var powerType = NormalizePowerUpType(player._powerupType);

        if (powerType == PlayerInfo.ePowerupType.AddColor)
        {
            var newGemType = player.powerupValue < 0 ? player._gemType : (eGemType)player.powerupValue;
            // For example, an AddColor player targeting Passing looks up the row
            // "AddColor_Passing".
            key = powerType.ToString() + "_" + newGemType.ToString();
        }
        else
        {
            key = powerType.ToString();
        }

        var synergyConfig = _synergyScoreConfig.list.Find(s => s.powerUp == key);

        if (synergyConfig != null)
        {
            foreach (var teamMatePlayer in lineup)
            {
                if( teamMatePlayer._idx != player._idx)
                { 
                    var delteFromGem = synergyConfig.getSynergyFromTeamMateWithGem(teamMatePlayer._gemType);
                    var delteFromPowerup = synergyConfig.getSynergyFromTeamMateWithPowerup(teamMatePlayer._powerupType, teamMatePlayer._gemType, teamMatePlayer.powerupValue);

                    totalContribute += delteFromGem + delteFromPowerup;
                }
            }
        }
        else
        {
            Debug.LogError("LineupManager - determineSynergyFromPlayer - can't find cfg for power up : " + key);
        }

        return totalContribute;
    }

    /// <summary>
    /// Reads the delta for replacing a player of one absolute level with another; if either level
    /// is at or beyond the table's size, it logs an error and returns 0.
    /// </summary>
    double DetermineImpactOfLevelChange(PlayerInfo from, PlayerInfo to)
    {
        int fromAbsLevel = from.GetAbsLevel();
        int toAbsLevel = to.GetAbsLevel();

        if (_synergyLevelDeltaScoreTable.GetLength(0) > fromAbsLevel && _synergyLevelDeltaScoreTable.GetLength(1) > toAbsLevel)
            return _synergyLevelDeltaScoreTable[fromAbsLevel, toAbsLevel];


        Debug.LogError("LineupManager - DetermineImpactOfLevelChange - got unexpected value of fromAbsLevel: " + fromAbsLevel + " totoAbsLevel" + toAbsLevel + "  - need to check levelDataScoreConfig");
        return 0;
    }

    /// <summary>
    /// Reads synergyBasicConfig.json from the configured folder.
    /// </summary>
    void Load_SynergyBaseConfig()
    {
        const string fileName = "synergyBasicConfig.json";
        var folderPath = Game.configController.GetConfigFolderPath();
        string filePath = Path.Combine(folderPath, fileName);
        string dataAsJson;

        // Android has a file system within a compressed jar
        // must use WWW to read the file
        if (filePath.Contains("://") || filePath.Contains(":///"))
        {
            WWW reader = new WWW(filePath); // this compiles to UnityEngine.WWW
            // Busy-waits until the download finishes, blocking the calling thread so the config is
            // ready when the method returns.
            while (!reader.isDone) { }
            dataAsJson = reader.text;
        }
        else
        {
            dataAsJson = File.ReadAllText(filePath);
        }

        // JsonUtility leaves any field absent from the JSON at its default of 0.
        _synergyBasicConfig = JsonUtility.FromJson<SynergyBasicConfig>(dataAsJson);

        if (_synergyBasicConfig == null)
        {
            Debug.LogError("LineupManager - Invalid " + fileName + " content \n" + dataAsJson);
        }
        else
        {
            Debug.Log("LineupManager - read " + fileName + " ok");
        }
    }

    void Load_SynergyScoreConfig()
    {
        const string fileName = "synergyScoreConfig.json";
        var folderPath = Game.configController.GetConfigFolderPath();
        string filePath = Path.Combine(folderPath, fileName);
        string dataAsJson;

        // Android has a file system within a compressed jar
        // must use WWW to read the file
        if (filePath.Contains("://") || filePath.Contains(":///"))
        {
            WWW reader = new WWW(filePath); // this compiles to UnityEngine.WWW
            while (!reader.isDone) { }
            dataAsJson = reader.text;
        }
        else
        {
            dataAsJson = File.ReadAllText(filePath);
        }

        // The file holds a bare JSON array, so it is wrapped to match SynergyScoreConfigList's
        // single list field.
        var modifiedJson = "{\"list\":" + dataAsJson + "}";

        _synergyScoreConfig = JsonUtility.FromJson<SynergyScoreConfigList>(modifiedJson);

        if (_synergyScoreConfig == null || _synergyScoreConfig.list == null || _synergyScoreConfig.list.Count == 0)
        {
            Debug.LogError("LineupManager - Invalid " + fileName);
        }
        else
        {
            Debug.Log("LineupManager - read " + fileName + " contains " + _synergyScoreConfig.list.Count + " records");
        }
    }

    void Load_LevelDeltaScoreConfig()
    {
        const string fileName = "synergyLevelDeltaScoreConfig.json";
        var folderPath = Game.configController.GetConfigFolderPath();
        string filePath = Path.Combine(folderPath, fileName);
        string dataAsJson;

        // Android has a file system within a compressed jar
        // must use WWW to read the file
        if (filePath.Contains("://") || filePath.Contains(":///"))
        {
            WWW reader = new WWW(filePath); // this compiles to UnityEngine.WWW
            while (!reader.isDone) { }
            dataAsJson = reader.text;
        }
        else
        {
            dataAsJson = File.ReadAllText(filePath);
        }

        // Same array wrapping as the score config.
        var modifiedJson = "{\"list\":" + dataAsJson + "}";

        _synergyLevelDeltaScoreConfig = JsonUtility.FromJson<SynergyLevelDeltaScoreConfigList>(modifiedJson);

        if (_synergyLevelDeltaScoreConfig == null || _synergyLevelDeltaScoreConfig.list == null || _synergyLevelDeltaScoreConfig.list.Count == 0)
        {
            Debug.LogError("LineupManager - Invalid " + fileName);
        }
        else
        {
            Debug.Log("LineupManager - read " + fileName + " contains " + _synergyLevelDeltaScoreConfig.list.Count + " records");
        }

        // The table is square, sized by the row count. Example: 13 rows with from values 0..12
        // give a 13x13 table, and column j is filled from to_j.
        var fromLevels = _synergyLevelDeltaScoreConfig.list.Count;
        if (_synergyLevelDeltaScoreConfig.list.Count > 0)
        {
            // populate static array for lookups
            _synergyLevelDeltaScoreTable = new double[fromLevels, fromLevels];

            foreach (var raw in _synergyLevelDeltaScoreConfig.list)
            {
                // Rows whose from value is outside the table are skipped; levels with no row keep
                // 0 for every target.
                if(raw.from < fromLevels)
                { 
                    for (int j = 0; j < fromLevels; ++j)
                    {
                        double delta = raw.getScoreOfTargetLevel(j);
                        _synergyLevelDeltaScoreTable[raw.from, j] = delta;
                    }
                } 
            } 
        }

    }


}
