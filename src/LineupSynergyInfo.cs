/*
 * Holds a lineup's synergy score, split into teammate and rule contributions with their totals,
 * and formats it as a multi-line debug string.
 */
using System.Collections.Generic;


public class LineupSynergyInfo {
    /// <summary>
    /// Keyed by player object; `ToString` walks this map and the rules map, so both must be set
    /// before it is called.
    /// </summary>
    public Dictionary<PlayerInfo,double> perTeamMatesContributions = null;
    public double totalTeamMatesContribution = 0.0;

    public Dictionary<string, double> perTeamRulesContributions = null;
    public double totalTeamRulesContribution = 0.0;

    public double totalSynergy = 0.0;

    public override string ToString(){   
        
        string teammatesInfo=string.Empty;
        foreach( KeyValuePair<PlayerInfo,double> pair in perTeamMatesContributions )
            {
                int id = pair.Key._idx;
                int level = pair.Key.GetAbsLevel();
                string player = pair.Key._lastName;
                PlayerInfo.ePowerupType powerupType = pair.Key._powerupType;
                string powerupValueString = string.Empty;
                // Only AddColor powerups append their value, read as a gem type inside brackets; a
                // negative value prints as "[]".
                if(pair.Key._powerupType == PlayerInfo.ePowerupType.AddColor) {
                    powerupValueString = "["; 
                    if(pair.Key.powerupValue >= 0)
                        powerupValueString += (eGemType)(pair.Key.powerupValue);
                    powerupValueString += "]"; 
                }
                teammatesInfo += "\n ID: "+ id +  " AL: "+level+" LN: "+ player  + " G: " + pair.Key._gemType + " PU: "+powerupType+powerupValueString+ " => " + pair.Value;
            } 

        string rulesInfo=string.Empty;
        foreach( KeyValuePair<string,double> pair in perTeamRulesContributions)
            {
                rulesInfo += "\n "+ pair.Key +  " => " + pair.Value;
            }

        // Totals come first, then the per-teammate lines, then the per-rule lines, each group
        // after "->".
        return "Synergy: "+totalSynergy + " => TeamMates: "+totalTeamMatesContribution + " TeamRules: "+totalTeamRulesContribution
                + "->"+teammatesInfo+"->"+rulesInfo ;

    }
}
