/*
 * Plays the wrapped explosion effect when any affected gem carries a Bomb_S or Bomb_S_Instant
 * bonus. It reads result.affectedGems rather than match sets and places the particle at the gem's
 * own position.
 */
using UnityEngine;

public class WrappedExplosionsBoardVFX : BaseBoardVFX
{
    public WrappedExplosionsBoardVFX()
    {
        vfxKey = BoardVFX.WrappedExplosion;
    }

    public override bool CanApply(Match3Results result)
    {
        foreach (var gem in result.affectedGems)
        {
            if (gem._bonusType == eGemBonusType.Bomb_S_Instant || gem._bonusType == eGemBonusType.Bomb_S)
            {
                return true;
            }
        }

        return false;
    }

    public override void OnApply(Match3Results result, Transform parent)
    {
        var vfx = VFXObjectPooler.Instance.GetParticleFromPool(vfxKey);
        vfx.gameObject.SetActive(true);

        // Each matching gem moves the same object, so the last one in affectedGems sets the final
        // position and colour.
        foreach (var gem in result.affectedGems)
        {
            if (gem._bonusType == eGemBonusType.Bomb_S_Instant || gem._bonusType == eGemBonusType.Bomb_S)
            {
                SetUpVFX(vfx, parent, gem.transform.position, gem.GemColor);
            }
        }
    }
}
