// Stand-in for the UI particle renderer: it holds the particle texture and restarts the particle
// system on its object.
using UnityEngine;

public class UIParticleSystem : MonoBehaviour
{
    public Texture particleTexture;

    public void Restart()
    {
        var system = GetComponent<ParticleSystem>();
        if (system == null) return;
        system.Clear();
        system.Play();
    }
}
