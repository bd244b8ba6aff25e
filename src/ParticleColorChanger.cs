using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tints a pooled particle effect: every system in particlesToTint takes the colour's RGB and keeps
/// its own start alpha.
/// </summary>
public class ParticleColorChanger : MonoBehaviour
{
    public List<ParticleSystem> particlesToTint = new List<ParticleSystem>();

    /// <summary>
    /// The system on this object, which plays the whole effect.
    /// </summary>
    public ParticleSystem ParentParticle
    {
        get { return GetComponent<ParticleSystem>(); }
    }

    /// <summary>
    /// isTransparentCase is set for gems without a colour of their own (alpha 0, e.g. Ref); the
    /// effect then keeps its own colours.
    /// </summary>
    public void TintParticles(Color color, bool isTransparentCase = false)
    {
        if (isTransparentCase)
        {
            return;
        }
        foreach (var particle in particlesToTint)
        {
            if (particle == null)
            {
                continue;
            }
            var main = particle.main;
            float alpha = main.startColor.color.a;
            main.startColor = new Color(color.r, color.g, color.b, alpha);
        }
    }
}
