using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// A challenge as stored on the server and sent through JsonUtility: its dates (Unix seconds), its
/// region, its game mode and who may enter.
/// </summary>
[Serializable]
public class Challenge
{
    public string Id;
    public string DisplayName;
    public string Description;
    public string Region;
    public long StartDate;
    public long EndDate;
    public bool IsDeleted;
    public GameMode GameMode;
    public EntranceCriteria EntranceCriteria;

    /// <summary>
    /// True between StartDate and EndDate.
    /// </summary>
    public bool IsLive()
    {
        long now = MathUtil.DateTimeToUnixTimestamp(DateTimeOffset.UtcNow);
        return StartDate <= now && now < EndDate;
    }

    /// <summary>
    /// The matchup holds NumberOfGames + MaxLossesPermitted games, so the permitted losses may all
    /// be used and the challenge ends at the next one.
    /// </summary>
    public bool IsMaxLossesReached(MatchUp matchUp)
    {
        return CountGames(matchUp, false) > GameMode.MaxLossesPermitted;
    }

    public bool IsWinsSatisfied(MatchUp matchUp)
    {
        return CountGames(matchUp, true) >= GameMode.NumberOfGames;
    }

    public bool IsEligibleToJoin()
    {
        return string.IsNullOrEmpty(IneligibleReason());
    }

    /// <summary>
    /// Why the signed-in user may not enter, or null if they may. Xp and league (the highest
    /// unlocked map) must lie within the entrance criteria; a maximum of 0 means no maximum.
    /// </summary>
    public string IneligibleReason()
    {
        if (EntranceCriteria == null)
        {
            return null;
        }
        int xp = Game.userInfo.xp;
        int level = Game.userInfo.hiUnlockedMapIdx;
        if (xp < EntranceCriteria.MinXp || (EntranceCriteria.MaxXp > 0 && xp > EntranceCriteria.MaxXp))
        {
            return LocalizationUtil.GetStringWithParamsAndDefault("CHALLENGE_XP_OUT_OF_RANGE",
                "YOUR XP MUST BE BETWEEN {0} AND {1}.", EntranceCriteria.MinXp, EntranceCriteria.MaxXp > 0 ? EntranceCriteria.MaxXp.ToString() : "-");
        }
        if (level < EntranceCriteria.MinLevel || (EntranceCriteria.MaxLevel > 0 && level > EntranceCriteria.MaxLevel))
        {
            return LocalizationUtil.GetStringWithParamsAndDefault("CHALLENGE_LEVEL_OUT_OF_RANGE",
                "YOUR LEAGUE MUST BE BETWEEN {0} AND {1}.", EntranceCriteria.MinLevel, EntranceCriteria.MaxLevel > 0 ? EntranceCriteria.MaxLevel.ToString() : "-");
        }
        return null;
    }

    /// <summary>
    /// The logo of an opponent. An id outside the user logos falls back to the one remembered for
    /// that opponent, or a new random one that is then remembered.
    /// </summary>
    public static Texture GetTextureForOpponent(string userId, int logoId)
    {
        int count = Game.colorSettings._userLogos.Count;
        if (logoId < 0 || logoId >= count)
        {
            int? remembered = Game.userInfo.GetMatchUpOpponentLogoId(userId);
            if (remembered == null || remembered.Value >= count)
            {
                remembered = UnityEngine.Random.Range(0, count);
                Game.userInfo.AddMatchUpOpponentLogoId(userId, remembered.Value);
            }
            logoId = remembered.Value;
        }
        return Game.colorSettings.GetLogoForUserTeam(logoId);
    }

    /// <summary>
    /// The team colours of an opponent, with the same fallback as the logo.
    /// </summary>
    public static TeamColorInfo GetTeamColorInfoForOpponent(string userId, int jerseyId)
    {
        int count = Game.colorSettings._userColorInfo.Count;
        if (jerseyId < 0 || jerseyId >= count)
        {
            int? remembered = Game.userInfo.GetMatchUpOpponentColourId(userId);
            if (remembered == null || remembered.Value >= count)
            {
                remembered = UnityEngine.Random.Range(0, count);
                Game.userInfo.AddMatchUpOpponentColourId(userId, remembered.Value);
            }
            jerseyId = remembered.Value;
        }
        return Game.colorSettings.GetColorsForUserTeam(jerseyId);
    }

    static int CountGames(MatchUp matchUp, bool won)
    {
        string me = AuthService.UserId;
        return matchUp.Games.Count(x => !string.IsNullOrEmpty(x.WinnerParticipantId) && (x.WinnerParticipantId == me) == won);
    }
}
