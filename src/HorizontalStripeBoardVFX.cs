/*
 * Plays the horizontal stripe effect when a gem with a Stripe_H or Stripe_H_Instant bonus appears
 * in any horizontal or vertical match set. The pooled particle goes to the center of the set
 * holding that gem and is tinted with the stripe gem's own colour, not the set's first gem.
 */
using System.Collections.Generic;
using UnityEngine;

public class HorizontalStripeBoardVFX : BaseBoardVFX
{

    public HorizontalStripeBoardVFX()
    {
        vfxKey = BoardVFX.HorizontalStripedLine;
    }

    public override bool CanApply(Match3Results result)
    {
        return CheckMatchSet(result._horizontals) || CheckMatchSet(result._verticals);
    }

    /// <summary>
    /// Stops at the first matching gem it finds, and an empty list returns false.
    /// </summary>
    private bool CheckMatchSet(List<MatchSet> matchSets)
    {
        foreach (var set in matchSets)
        {
            foreach (var gem in set._gems)
            {
                if (gem._bonusType == eGemBonusType.Stripe_H || gem._bonusType == eGemBonusType.Stripe_H_Instant)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Every stripe gem found repositions the same pooled object. Horizontal sets are visited
    /// before vertical ones, so the last stripe gem found overall decides the final position and
    /// colour.
    /// </summary>
    public override void OnApply(Match3Results result, Transform parent)
    {
        var vfx = VFXObjectPooler.Instance.GetParticleFromPool(vfxKey);

        foreach (var matchSet in result._horizontals)
        {
            foreach (var gem in matchSet._gems)
            {
                if (gem._bonusType == eGemBonusType.Stripe_H || gem._bonusType == eGemBonusType.Stripe_H_Instant)
                {
                    SetUpVFX(vfx, parent, matchSet.center, gem.GemColor);
                }
            }
        }

        foreach (var matchSet in result._verticals)
        {
            foreach (var gem in matchSet._gems)
            {
                if (gem._bonusType == eGemBonusType.Stripe_H || gem._bonusType == eGemBonusType.Stripe_H_Instant)
                {
                    SetUpVFX(vfx, parent, matchSet.center, gem.GemColor);
                }
            }
        }
    }

}
