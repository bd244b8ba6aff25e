/*
 * Spawns a copy of the particles prefab as a child of the canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticleActivationButton : MonoBehaviour
{
    public Canvas canvas;
    public GameObject particles;

    public void CreateInCanvas()
    {
        Instantiate(particles, canvas.transform);
    
    }
}
