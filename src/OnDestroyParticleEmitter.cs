/*
 * When this object is destroyed, spawns a copy of the assigned particle prefab at its position and
 * rotation and tints it with particlesTintColor.
 */
using UnityEngine;

public class OnDestroyParticleEmitter : MonoBehaviour
{
    [SerializeField]
    private GameObject particlesToEmit;
    private Color particlesTintColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    private void Awake()
    {
        
    }

    private void OnDestroy()
    {
        if(particlesToEmit != null)
        {
            var instance = Instantiate(particlesToEmit, gameObject.transform.position, gameObject.transform.rotation);
            // The prefab needs a ParticleColorChanger component for the tint call below.
            var vfx = instance.GetComponent<ParticleColorChanger>();
            vfx.TintParticles(particlesTintColor, false);
        }
    }
}
