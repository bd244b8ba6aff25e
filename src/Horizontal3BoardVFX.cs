using UnityEngine;

public class Horizontal3BoardVFX : BaseBoardVFX
{
    public Horizontal3BoardVFX ()
	{
        vfxKey = BoardVFX.Horizontal3;
	}

    /// <summary>
    /// True if any horizontal match has exactly 3 gems; 4 gems match neither this nor the 5 check.
    /// </summary>
    public override bool CanApply(Match3Results result)
    {
        foreach (var matchSet in result._horizontals)
        {
            if (matchSet._gems.Count == 3) return true;
        }

        return false;
    }

    /// <summary>
    /// One pooled object is taken, and each 3-gem match set moves it again, so only the last such set's
    /// position and colour remain.
    /// </summary>
    public override void OnApply(Match3Results results, Transform parent)
    {
        var vfx = VFXObjectPooler.Instance.GetParticleFromPool(vfxKey);

        foreach (var matchSet in results._horizontals)
        {
            if (matchSet._gems.Count == 3) SetUpVFX(vfx, parent, matchSet.center, matchSet._gems[0].GemColor);
        }
    }
}
