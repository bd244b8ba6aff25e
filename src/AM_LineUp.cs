/*
 * Holds a hockey line-up as an id and a level for each of six positions (left and right wing,
 * centre, left and right defence, goalie) plus a team strength score. One constructor takes the
 * twelve values directly and leaves strength at 0. The other fills the slots from a
 * position-to-player map and sums a strength score along the way. ToString flattens the twelve
 * values into one colon-separated string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AM_LineUp
{
    public int lw_id, lw_lvl;
    public int c_id,  c_lvl;
    public int rw_id, rw_lvl;
    public int ld_id, ld_lvl;
    public int rd_id, rd_lvl;
    public int g_id,  g_lvl;

    /// <summary>
    /// Only the dictionary constructor computes this; the positional constructor always leaves it
    /// at 0.
    /// </summary>
    public int teamStrength;

    public AM_LineUp(int lw_id, int lw_lvl,
                    int c_id, int c_lvl,
                    int rw_id, int rw_lvl,
                    int ld_id, int ld_lvl,
                    int rd_id, int rd_lvl,
                    int g_id, int g_lvl)
    {
        this.lw_id = lw_id; this.lw_lvl = lw_lvl;
        this.c_id = c_id; this.c_lvl = c_lvl;
        this.rw_id = rw_id; this.rw_lvl = rw_lvl;
        this.ld_id = ld_id; this.ld_lvl = ld_lvl;
        this.rd_id = rd_id; this.rd_lvl = rd_lvl;
        this.g_id = g_id; this.g_lvl = g_lvl;
        teamStrength = 0;
    }
    /// <summary>
    /// Slots whose position is absent from the map keep their default of 0 for both id and level.
    /// </summary>
    public AM_LineUp(Dictionary<PlayerInfo.ePosType, PlayerInfo> lineup)
    {
        teamStrength = 0;
        foreach( KeyValuePair<PlayerInfo.ePosType, PlayerInfo> t in lineup )
        {
            PlayerInfo.ePosType posType = t.Key;
            PlayerInfo player = t.Value;

            int rarity = player._cardRarity;
            int lvl = player._level;
            int id = player._idx;
            // Each player adds level + 1 plus a rarity bonus of 0, 2, 5 or 8 for rarity 0 to 3.
            // For example, level 3 with rarity 2 adds 3 + 1 + 5 = 9. Any other rarity adds no
            // bonus.
            teamStrength += lvl + 1;
            switch( rarity)
            {
                case 0: teamStrength += 0; break;
                case 1: teamStrength += 2; break;
                case 2: teamStrength += 5; break;
                case 3: teamStrength += 8; break;
            }

            switch( posType )
            {
                case PlayerInfo.ePosType.C:
                    c_id = id;
                    c_lvl = lvl;
                break;
                case PlayerInfo.ePosType.LW:
                    lw_id = id;
                    lw_lvl = lvl;
                break;
                case PlayerInfo.ePosType.RW:
                    rw_id = id;
                    rw_lvl = lvl;
                break;
                case PlayerInfo.ePosType.LD:
                    ld_id = id;
                    ld_lvl = lvl;
                break;
                case PlayerInfo.ePosType.RD:
                    rd_id = id;
                    rd_lvl = lvl;
                break;
                case PlayerInfo.ePosType.G:
                    g_id = id;
                    g_lvl = lvl;
                break;
                // A position outside the six still counts toward teamStrength above, but fills no
                // slot.
                default: break;
            }
        }
    }

    /// <summary>
    /// Output order is lw, c, rw, ld, rd, g, each as id:level, so a line-up gives exactly twelve
    /// colon-separated numbers.
    /// </summary>
    public override string ToString()
    {
        return 
        lw_id + ":" + lw_lvl + ":" 
        + c_id + ":" + c_lvl + ":" 
        + rw_id + ":" + rw_lvl + ":"
        + ld_id + ":" + ld_lvl + ":"
        + rd_id + ":" + rd_lvl + ":"
        + g_id + ":" + g_lvl;
    }
}
