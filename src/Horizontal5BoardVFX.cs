/*
 * Plays the horizontal five-gem effect when any horizontal match set holds exactly five gems. The
 * pooled particle is placed at that set's center and tinted with its first gem's colour.
 */
using UnityEngine;

public class Horizontal5BoardVFX : BaseBoardVFX
{
	public Horizontal5BoardVFX ()
	{
        vfxKey = BoardVFX.Horizontal5;
	}

    public override bool CanApply(Match3Results result)
    {
        foreach (var matchSet in result._horizontals)
        {
            if (matchSet._gems.Count == 5) return true;
        }

        return false;
    }

    /// <summary>
    /// One pooled object is moved for every horizontal set of exactly 5.
    /// </summary>
    public override void OnApply(Match3Results results, Transform parent)
    {
        var vfx = VFXObjectPooler.Instance.GetParticleFromPool(vfxKey);

        foreach (var matchSet in results._horizontals)
        {
            // Sets of four or six gems are skipped, because only exactly five counts.
            if (matchSet._gems.Count != 5) continue;
            SetUpVFX(vfx, parent, matchSet.center, matchSet._gems[0].GemColor);
        }
    }
}
