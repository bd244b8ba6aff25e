using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Precomputed per-rarity levels for each mastery level: rare, epic and legendary trail common by
/// 2, 5 and 8.
/// </summary>
public class LevelLookup
{
    private readonly List<Level> _levels;

    private const int RareModifier = -2;
    private const int EpicModifier = -5;
    private const int LegendaryModifier = -8;
    public LevelLookup()
    {
        _levels = new List<Level>();
        // Index i holds level i + 1, so the list is one-based by content. Low levels give
        // non-positive higher-rarity values, e.g. level 3 has an epic value of −2.
        for (var i = 0; i < SCRewardConstants.MastreyLevelMax; i++)
        {
            var l = (i + 1);
            var level = new Level
            {
                Common = l,
                Rare = l + RareModifier,
                Epic = l + EpicModifier,
                Legendary = l + LegendaryModifier
            };

            _levels.Add(level);
        }
    }

    /// <summary>
    /// Level struct populated for you by this class. So look up the level you want here and build it
    /// into the game mode struct
    /// </summary>
    public struct Level
    {
        public int Common;
        public int Rare;
        public int Epic;
        public int Legendary;

        /// <summary>
        /// uses the enum from player card booster RM_Reward
        /// typesCommon = 0,
        /// typesRare = 1,
        /// typesEpic = 2,
        /// typesLegendary = 3,
        /// </summary>
        /// <param name="rarity"></param>
        /// <param name="zeroIndex">if calling this from client code set to true</param>
        /// <returns></returns>
        public int GetLevelForRarity(int rarity, bool zeroIndex = false)
        {
            switch (rarity)
            {
                case 0:
                    // With zeroIndex each result is shifted down by one to match zero-based client
                    // indexing.
                    return zeroIndex ? Common - 1 : Common;
                case 1:
                    return zeroIndex ? Rare - 1 : Rare;
                case 2:
                    return zeroIndex ? Epic - 1 : Epic;
                case 3:
                    return zeroIndex ? Legendary - 1 : Legendary;
                default:
                    Debug.LogError("Unknown rarity passed to us!");
                    // −1 signals an unknown rarity, so callers must check it before using the
                    // value as an index.
                    return -1;
            }
        }
    }

    /// <summary>
    /// returns struct with level for each rarity
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public Level GetLevelLookUp(int level)
    {
        var lookUp = level - 1;

        // Out-of-range levels, including 0, return a default Level with every field 0 rather than
        // throwing.
        return lookUp < 0 || lookUp > _levels.Count - 1 ? new Level() : _levels[lookUp];
    }
}
