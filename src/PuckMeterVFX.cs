using UnityEngine;

/// <summary>
/// The glow on the puck card while its meter is full: Activate(true) plays the particle systems
/// under this object, Activate(false) stops them.
/// </summary>
public class PuckMeterVFX : MonoBehaviour
{
    public void Activate(bool on)
    {
        foreach (var particle in GetComponentsInChildren<ParticleSystem>(true))
        {
            if (on)
            {
                particle.Play();
            }
            else
            {
                particle.Stop();
            }
        }
    }
}
