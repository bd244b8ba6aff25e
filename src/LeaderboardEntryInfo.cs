/*
 * Serializable data attached to leaderboard entries: LbInfo and LeaderboardEntryInfo carry a team
 * line-up plus tag, logo and color names, the latter also a name and region, and TeamLineUp
 * flattens a six-position line-up into id and level pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LbInfo
{
    public string tag;
    public TeamLineUp lineUp;
    public string logoName;
    public string colorName;

    /// <summary>
    /// LbInfo and LeaderboardEntryInfo can be created with no arguments; TeamLineUp declares no
    /// such constructor, so it is built only from twelve values or a line-up dictionary.
    /// </summary>
    public LbInfo() { }
}

[Serializable]
public class TeamLineUp
{
    public int lw_id;
    public int lw_lvl;

    public int c_id;
    public int c_lvl;

    public int rw_id;
    public int rw_lvl;

    public int ld_id;
    public int ld_lvl;

    public int rd_id;
    public int rd_lvl;

    public int g_id;
    public int g_lvl;

    public TeamLineUp(
        int lw_id,
        int lw_lvl,
        int c_id,
        int c_lvl,
        int rw_id,
        int rw_lvl,
        int ld_id,
        int ld_lvl,
        int rd_id,
        int rd_lvl,
        int g_id,
        int g_lvl)
    {
        this.lw_id = lw_id;
        this.lw_lvl = lw_lvl;

        this.c_id = c_id;
        this.c_lvl = c_lvl;

        this.rw_id = rw_id;
        this.rw_lvl = rw_lvl;

        this.ld_id = ld_id;
        this.ld_lvl = ld_lvl;

        this.rd_id = rd_id;
        this.rd_lvl = rd_lvl;

        this.g_id = g_id;
        this.g_lvl = g_lvl;
    }

    /// <summary>
    /// Copies each entry's _idx and _level into the fields for its position. Positions absent from
    /// the dictionary keep 0, enum values other than the six listed are skipped, and a null
    /// dictionary throws when the loop starts.
    /// </summary>
    public TeamLineUp(Dictionary<PlayerInfo.ePosType, PlayerInfo> _lineup)
    {
        foreach (KeyValuePair<PlayerInfo.ePosType, PlayerInfo> _kvp in _lineup)
        {
            PlayerInfo.ePosType _pos = _kvp.Key;
            var _id = _kvp.Value._idx;
            var _lvl = _kvp.Value._level;
            switch (_pos)
            {
                case PlayerInfo.ePosType.C:
                    c_id = _id;
                    c_lvl = _lvl;
                    break;
                case PlayerInfo.ePosType.LW:
                    lw_id = _id;
                    lw_lvl = _lvl;
                    break;
                case PlayerInfo.ePosType.RW:
                    rw_id = _id;
                    rw_lvl = _lvl;
                    break;
                case PlayerInfo.ePosType.LD:
                    ld_id = _id;
                    ld_lvl = _lvl;
                    break;
                case PlayerInfo.ePosType.RD:
                    rd_id = _id;
                    rd_lvl = _lvl;
                    break;
                case PlayerInfo.ePosType.G:
                    g_id = _id;
                    g_lvl = _lvl;
                    break;
            }
        }
    }

    /// <summary>
    /// Example: lw_id 12, lw_lvl 3 and every other field 0 give
    /// "LW:12-3,C:0-0,RW:0-0,LD:0-0,RD:0-0,G:0-0".
    /// </summary>
    public override string ToString()
    {
        return "LW:" + lw_id + "-" + lw_lvl
                + ",C:" + c_id + "-" + c_lvl
                + ",RW:" + rw_id + "-" + rw_lvl
                + ",LD:" + ld_id + "-" + ld_lvl
                + ",RD:" + rd_id + "-" + rd_lvl
                + ",G:" + g_id + "-" + g_lvl;
    }
}

[Serializable]
public class LeaderboardEntryInfo
{
    public TeamLineUp lineUp;
    public string name;
    public string logoName;
    public string colorName;
    public string tag;
    public string region;

    public LeaderboardEntryInfo() { }
}
