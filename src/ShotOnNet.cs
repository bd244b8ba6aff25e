/*
 * Serializable record of one shot on net, convertible to a dictionary that stores the team as its
 * integer value, and to a one-line text form.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ShotOnNet
{
    public enum ShootingTeam { Home, Away };

    // NOTE: Don't reorder
    public int Period;
    public double Seconds;
    public bool IsGoal;
    public ShootingTeam Team;

    public IDictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>()
        {
            { "Period", Period },
            { "Seconds", Seconds },
            { "IsGoal", IsGoal },
            { "Team", (int)Team }
        };
    }

    public ShotOnNet Clone()
    {
        // Memberwise copy; every field is a value type, so the copy is independent of the
        // original.
        return (ShotOnNet)MemberwiseClone();
    }

    public override string ToString()
    {
        IDictionary<string, object> shotDict = ToDictionary();
        // Produces text such as "Period:2, Seconds:35.5, IsGoal:True, Team:1" for an away goal.
        return string.Format("{0}:{1}, {2}:{3}, {4}:{5}, {6}:{7}",
            "Period", shotDict["Period"],
            "Seconds", shotDict["Seconds"],
            "IsGoal", shotDict["IsGoal"],
            "Team", shotDict["Team"]);
    }
}
