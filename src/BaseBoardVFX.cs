/*
 * Base for board match effects: each subclass sets vfxKey and decides from a match result whether
 * to play. SetUpVFX activates a pooled particle object, reparents it, places it and tints it.
 */
using UnityEngine;

public abstract class BaseBoardVFX
{
    protected BoardVFX vfxKey;
    public abstract bool CanApply(Match3Results result);
    public abstract void OnApply(Match3Results result, Transform parent);

    protected void SetUpVFX(ParticleColorChanger vfx, Transform parent, Vector2 position, Color gemColor)
    {
        vfx.gameObject.SetActive(true);
        vfx.transform.SetParent(parent);
        vfx.transform.position = position;
        vfx.transform.localScale = vfx.transform.localScale;
        vfx.TintParticles(gemColor, false);
        vfx.transform.SetAsLastSibling();
    }
}
