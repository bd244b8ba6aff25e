using UnityEngine;

public class Vertical3BoardVFX : BaseBoardVFX
{
    public Vertical3BoardVFX()
    {
        vfxKey = BoardVFX.Vertical3;
    }

    /// <summary>
    /// Only an exact count of 3 among vertical matches qualifies.
    /// </summary>
    public override bool CanApply(Match3Results result)
    {
        foreach (var matchSet in result._verticals)
        {
            if (matchSet._gems.Count == 3) return true;
        }

        return false;
    }

    /// <summary>
    /// One pooled object is repositioned per 3-gem vertical set, so the last such set wins.
    /// </summary>
    public override void OnApply(Match3Results results, Transform parent)
    {
        var vfx = VFXObjectPooler.Instance.GetParticleFromPool(vfxKey);

        foreach (var matchSet in results._verticals)
        {
            if (matchSet._gems.Count == 3) SetUpVFX(vfx, parent, matchSet.center, matchSet._gems[0].GemColor);
        }
    }
}
