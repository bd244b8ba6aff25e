/*
 * Holds one leaderboard row as plain settable properties with no logic: rank, user name and id,
 * badge, a numeric value, an info string, a parsed LbInfo, and logo and color names.
 */
using UnityEngine;

public class  LeaderboardEntry
{
    private long _rank;
    public long Rank
    {
        get { return _rank; }
        set { _rank = value; }
    }

    private string _userName;
    public string UserName
    {
        get { return _userName; }
        set { _userName = value; }
    }

    private string _userId;
    public string UserId
    {
        get { return _userId; }
        set { _userId = value; }
    }

    private string _badgeId;
    public string BadgeId
    {
        get { return _badgeId; }
        set { _badgeId = value; }
    }

    private string _info;
    public string Info
    {
        get { return _info; }
        set { _info = value; }
    }

    private long _value;
    public long Value
    {
        get { return _value; }
        set { _value = value; }
    }

    /// <summary>
    /// Stored separately from the Info string; nothing in this class keeps the two in agreement.
    /// </summary>
    private LbInfo _lbInfo;
    public LbInfo LbInfo
    {
        get { return _lbInfo; }
        set { _lbInfo = value; }
    }

    private string _logo;
    public string Logo
    {
        get { return _logo; }
        set { _logo = value; }
    }

    private string _color;
    public string Color
    {
        get { return _color; }
        set { _color = value; }
    }
}
