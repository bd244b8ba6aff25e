/*
 * Holds the secondary goals for one game: a bonus multiplier and a list of Incentive counters,
 * each with a type, a current count and a threshold. Callers raise, lower or set counts by
 * IncentiveType and get back whether the threshold is reached. Each lookup acts on the first entry
 * of that type and does nothing, or returns false, when the list is null or has no such entry.
 * updateExtRef tags the object with its schedule and game, and two static maps turn a gem type
 * into the matching power-up or color-set incentive type.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class SecondaryIncentive
{
	//Reference info of the game multipler belongs to
	public int __mapScheduleId = -1;  //the schedule Id of the season game
	public int __gameId; //the id of the game the incentive is associated with
	public bool __isPlayOffGame; //a bool to indicate if the game is a playoff game
    public double bonusMultiplier = 1.0d;
    public List<Incentive> incentives = new List<Incentive>();

    /// <summary>
    /// Copies the multiplier and reference fields, then gives the copy its own list of cloned
    /// Incentive objects. Counting on the copy therefore leaves this object's counts unchanged.
    /// </summary>
    public SecondaryIncentive Clone()
    {
        SecondaryIncentive newSec = (SecondaryIncentive)this.MemberwiseClone();
        newSec.incentives = new List<Incentive>();
        foreach (Incentive incentive in incentives)
        {
            newSec.incentives.Add(incentive.Clone());
        }
        return newSec;
    }

    public void updateExtRef(int mapScheduleId, int gameId, bool isPlayoff)
    {
    	__mapScheduleId = mapScheduleId;
    	__gameId = gameId;
    	__isPlayOffGame = isPlayoff;
    }

    /// <summary>
    /// Replaces the list, dropping any existing counts, with one Incentive per IncentiveType value
    /// at threshold 0 and no rewards. Since xValue also starts at 0, CheckThreshold reports every
    /// type as reached at once.
    /// </summary>
    public void EnableAllIncentivesWithDefaultValue()
    {
        incentives = new List<Incentive>();
        foreach (IncentiveType incentiveType in Enum.GetValues(typeof(IncentiveType)))
        {
            Incentive newIncentive = new Incentive(incentiveType, 0, 0, 0);
            incentives.Add(newIncentive);
        }
    }

    /// <summary>
    /// Another name for incentives; if null is assigned here, the count methods below return false
    /// or do nothing.
    /// </summary>
    public List<Incentive> secondaryIncentives
    {
        get {
            return this.incentives;
        }
        set {
            incentives = value;
        }
    }

    /// <summary>
    /// Adds count to the first entry of that type and reports whether it is at or above its
    /// threshold. With threshold 3 and a count of 2, one increment gives 3 and returns true, and
    /// later increments keep returning true. A type not in the list is not added, and the method
    /// returns false.
    /// </summary>
    public bool IncrementCountAndCheckThreshold(IncentiveType type, int count = 1)
    {
        if (incentives == null)
        {
            return false;
        }

        foreach (var secondaryIncentive in incentives)
        {
            if (secondaryIncentive.type == type)
            {
                secondaryIncentive.xValue += count;
                return secondaryIncentive.xValue >= secondaryIncentive.xThreshold;
            }
        }
        return false;
    }

    /// <summary>
    /// Subtracts from the first matching entry without reporting on the threshold; CheckThreshold
    /// gives the state afterwards.
    /// </summary>
    public void DecrementCountAndCheckThreshold(IncentiveType type, int count = 1)
    {
        if (incentives == null)
        {
            return;
        }

        foreach (var secondaryIncentive in incentives)
        {
            if (secondaryIncentive.type == type)
            {
                secondaryIncentive.xValue -= count;
                return;
            }
        }
    }

    /// <summary>
    /// Overwrites the count rather than adding to it, so it can also lower it; the return value
    /// follows the same threshold rule as the increment.
    /// </summary>
    public bool SetCountAndCheckThreshold(IncentiveType type, int count)
    {
        if (incentives == null)
        {
            return false;
        }

        foreach (var secondaryIncentive in incentives)
        {
            if (secondaryIncentive.type == type)
            {
                secondaryIncentive.xValue = count;
                return secondaryIncentive.xValue >= secondaryIncentive.xThreshold;
            }
        }
        return false;
    }

    public bool CheckThreshold(IncentiveType type)
    {
        if (incentives == null)
        {
            return false;
        }

        foreach (var secondaryIncentive in incentives)
        {
            if (secondaryIncentive.type == type)
            {
                return secondaryIncentive.xValue >= secondaryIncentive.xThreshold;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps a gem type to its power-up incentive type; any gem type not listed gets
    /// IncentiveType.NONE.
    /// </summary>
    public static IncentiveType GetIncentiveTypeForAddColorPowerUp(eGemType gemType)
    {
        switch (gemType)
        {
            case eGemType.Puck:
                return IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_GREY_PUCK_COLORS;
            case eGemType.Defense:
                return IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_BLUE_DEFENSE_COLORS;
            case eGemType.PuckHandling:
                return IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_GREEN_PUCKHANDLING_COLORS;
            case eGemType.Sniper:
                return IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_RED_SNIPER_COLORS;
            case eGemType.Passing:
                return IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_ORANGE_PASSING_COLORS;
            case eGemType.Toughness:
                return IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_PURPLE_TOUGHNESS_COLORS;
            case eGemType.Heart:
                return IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_YELLOW_HEART_COLORS;
            default:
                return IncentiveType.NONE;
        }
    }

    /// <summary>
    /// Same mapping for the set-making incentive types, also falling back to NONE.
    /// </summary>
    public static IncentiveType GetIncentiveTypeForMakeSetOf(eGemType gemType)
    {
        switch (gemType)
        {
            case eGemType.Puck:
                return IncentiveType.MAKE_X_NUMBER_OF_GREY_PUCK_COLOR_SETS;
            case eGemType.Defense:
                return IncentiveType.MAKE_X_NUMBER_OF_BLUE_DEFENSE_COLOR_SETS;
            case eGemType.PuckHandling:
                return IncentiveType.MAKE_X_NUMBER_OF_GREEN_PUCKHANDLING_COLOR_SETS;
            case eGemType.Sniper:
                return IncentiveType.MAKE_X_NUMBER_OF_RED_SNIPER_COLOR_SETS;
            case eGemType.Passing:
                return IncentiveType.MAKE_X_NUMBER_OF_ORANGE_PASSING_COLOR_SETS;
            case eGemType.Toughness:
                return IncentiveType.MAKE_X_NUMBER_OF_PURPLE_TOUGHNESS_COLOR_SETS;
            case eGemType.Heart:
                return IncentiveType.MAKE_X_NUMBER_OF_YELLOW_HEART_COLOR_SETS;
            default:
                return IncentiveType.NONE;
        }
    }
}

/// <summary>
/// Wraps a list of these objects so they can be serialized as one table.
/// </summary>
[Serializable]
public class SecondaryIncentiveExtTable
{
    public List<SecondaryIncentive> list;
}
