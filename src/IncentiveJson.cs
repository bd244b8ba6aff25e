using System.Collections.Generic;
using System;

[System.Serializable]
public class Incentive
{
    //Reference info of the game multipler belongs to
    public int __mapScheduleId;  //the schedule Id of the season game
    public int __gameId; //the id of the game the incentive is associated with
    public bool __isPlayOffGame; //a bool to indicate if the game is a playoff game
    public IncentiveType type;
    /// <summary>
    /// An incentive counts as reached once xValue is at least xThreshold; a threshold of 0 is
    /// reached from the start.
    /// </summary>
    public int xThreshold;      //count needed to reach the incentive
    public int xValue;          //current count

    public int coinsReward = 0;
    public int gemsReward = 0;

    public Incentive(IncentiveType type, int xThreshold, int coinsReward, int gemsReward)
    {
        this.type = type;
        this.xThreshold = xThreshold;
        xValue = 0;
        this.coinsReward = coinsReward;
        this.gemsReward = gemsReward;
    }

    public Incentive Clone()
    {
        // The shallow copy is a full copy here since every field is a value type or enum.
        return (Incentive)this.MemberwiseClone();
    }

    /// <summary>
    /// Links the incentive to its scheduled or playoff game after creation or cloning.
    /// </summary>
    public void updateExtRef(int mapScheduleId, int gameId, bool isPlayoff)
    {
        __mapScheduleId = mapScheduleId;
        __gameId = gameId;
        __isPlayOffGame = isPlayoff;
    }
}

[Serializable]
public class IncentiveExtTable
{
    public List<Incentive> list;

}
