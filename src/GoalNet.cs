/*
 * Shakes a goal net through shader properties each time ShootingPuck raises puckHitsNetEvent.
 * Start subscribes and OnDestroy unsubscribes, and every hit starts its own PlayNetAnimation
 * coroutine.
 */
using System.Collections;
using UnityEngine;

public class GoalNet : MonoBehaviour
{
    [SerializeField]
    private Material netMaterial;
    [SerializeField]
    private float baseShakeMagnitude = 0.01f;
    [SerializeField]
    private float animationTime = 1.0f;

    private void Start()
    {
        ShootingPuck.puckHitsNetEvent += StartAnimationCoroutine;
    }

    private void StartAnimationCoroutine(Vector3 puckPosition)
    {
        StartCoroutine(PlayNetAnimation(puckPosition));
    }

    private IEnumerator PlayNetAnimation(Vector3 puckPosition)
    {
        netMaterial.SetFloat("_AnimateMesh", 1);
        netMaterial.SetVector("_PuckPosition", puckPosition);

        float time = animationTime;
        while (time > 0)
        {
            // Oscillates once per second of Time.time, with an amplitude that shrinks linearly
            // with the remaining time: with the defaults it is 0.01 at the start and 0.005
            // halfway.
            float magnitude = Mathf.Sin(Time.time * Mathf.PI * 2) * baseShakeMagnitude * time;
            netMaterial.SetFloat("_Magnitude", magnitude);

            time -= Time.deltaTime;
            yield return null;
        }

        // Turns mesh animation off once the countdown passes zero.
        netMaterial.SetFloat("_AnimateMesh", 0);
    }

    private void OnDestroy()
    {
        ShootingPuck.puckHitsNetEvent -= StartAnimationCoroutine;
    }

}
