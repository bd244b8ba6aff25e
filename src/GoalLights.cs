/*
 * Lights a goal lamp and its mirrored reflection after a goal, red or green, at the opposite end
 * of the stadium when not on the player's side. TurnOnGoalLight places the objects, sets isPlaying
 * and starts PlayLightAnimation; while isPlaying is set, further calls do nothing. A red light
 * also pulses, turns the reflection to face the minigames camera, raises camera-flash emission and
 * stanchion brightness, and may show a big glow. Flash emission then decays to a tenth of its peak
 * over lightsAnimationDuration.
 */
using System.Collections;
using UnityEngine;

public class GoalLights : MonoBehaviour
{
    [SerializeField]
    private Camera minigamesCamera;
    [SerializeField]
    private GameObject glowObject;
    [SerializeField]
    private GameObject glowObjectReflection;
    [SerializeField]
    private GameObject bigGlowObject;
    [SerializeField]
    private MeshRenderer glowObjectRenderer;
    [SerializeField]
    private MeshRenderer animatedLightRenderer;
    [SerializeField]
    private MeshRenderer stanchionsRenderer;
    [SerializeField]
    private ParticleSystem cameraFlashesPS;
    /// <summary>
    /// Cached from cameraFlashesPS in Start; setting rateOverTime through this module changes the
    /// particle system's emission.
    /// </summary>
    private ParticleSystem.EmissionModule cameraFlashes;
    [SerializeField]
    private Transform redLightPlayerSidePosition;
    [SerializeField]
    private Transform greenLightPlayerSidePosition;
    [SerializeField]
    private Transform bigLightPlayerSidePosition;
    [SerializeField]
    private Color redLightTint;
    [SerializeField]
    private Color greenLightTint;
    [Tooltip("How long are we seeing the action screen after the goal was scored, before switching to normal view? Play big red glow for this duration.")]
    [SerializeField]
    private float actionScreenDuration = 2.0f;
    [Tooltip("For how long in general should lights be played? Includes duration of red and green lights and duration of camera flashes damping.")]
    [SerializeField]
    private float lightsAnimationDuration = 4.0f;
    [Tooltip("Particles per second for camera flashes that is set after a goal was scored. Normal value (during regular gameplay) will be set to 1/10 of this value.")]
    [SerializeField]
    private float cameraFlashesRateAfterGoal = 150;
    [SerializeField]
    private float redLightPulseSpeed = 500;
    /// <summary>
    /// Cleared when the main light loop ends, before the stanchions finish dimming, so a new goal
    /// can start while they still fade.
    /// </summary>
    private bool isPlaying;

    private IEnumerator billboardingCoroutine;
    /// <summary>
    /// Captured in Start and restored once billboarding stops, so the reflection never keeps a
    /// camera-facing rotation.
    /// </summary>
    private Vector3 originalGlowObjRotation;

    private void Start()
    {
        cameraFlashes = cameraFlashesPS.emission;
        originalGlowObjRotation = glowObjectReflection.transform.localEulerAngles;
        // Shared materials change every renderer that uses them, so the animation flag starts at
        // zero for all of them.
        animatedLightRenderer.sharedMaterial.SetFloat("_isAnimating", 0.0f);
    }

    public void TurnOnGoalLight(bool isGreen = false, bool isPlayersSide = false)
    {
        if (!isPlaying)
        {
            Vector3 glowPosition = isGreen ? greenLightPlayerSidePosition.position : redLightPlayerSidePosition.position;

            // Lights not on the player's side are mirrored through the origin in X and Z.
            glowPosition = isPlayersSide ? glowPosition : InvertAcrossStadium(glowPosition);
            glowObject.transform.position = glowPosition;

            // The reflection mirrors the lamp's height below y = 0, e.g. y 3 becomes -3.
            glowPosition.y = -glowPosition.y;
            glowObjectReflection.transform.position = glowPosition;

            glowObjectRenderer.sharedMaterial.color = isGreen ? greenLightTint : redLightTint;

            // The big glow is only moved for red lights, since only the red path activates it.
            if (!isGreen)
            {
                Vector3 bigGlowPosition = bigLightPlayerSidePosition.position;
                bigGlowPosition = isPlayersSide ? bigGlowPosition : InvertAcrossStadium(bigGlowPosition);
                bigGlowObject.transform.position = bigGlowPosition;
            }

            isPlaying = true;
            StartCoroutine(PlayLightAnimation(isGreen));
        }
    }

    private IEnumerator PlayLightAnimation(bool isGreen)
    {
        glowObjectReflection.SetActive(true);
        if (!isGreen)
        {
            glowObjectRenderer.sharedMaterial.SetFloat("_Speed", redLightPulseSpeed);
            billboardingCoroutine = BillboardObject(glowObjectReflection.transform);
            StartCoroutine(billboardingCoroutine);

            cameraFlashes.rateOverTime = cameraFlashesRateAfterGoal;
            if (stanchionsRenderer != null)
            {
                stanchionsRenderer.material.SetFloat("_LightsBrightness", 1.0f);
            }

            // Without this branch there is no wait, so billboarding runs one step before being
            // stopped.
            if (Game.tutManager.isEndOfTutorial())
            {
                bigGlowObject.SetActive(true);

                yield return new WaitForSeconds(actionScreenDuration);

                bigGlowObject.SetActive(false);
            }
            // Must stop before the rotation is restored below, or the coroutine would overwrite it
            // on later frames.
            StopCoroutine(billboardingCoroutine);
        }
        else
        {
            glowObjectRenderer.sharedMaterial.SetFloat("_Speed", 0.0f);
        }

        glowObjectReflection.transform.localEulerAngles = originalGlowObjRotation;
        glowObject.SetActive(true);
        animatedLightRenderer.sharedMaterial.SetFloat("_isAnimating", isGreen ? 0 : 1);

        float time = 0;
        float timePercent = 0;
        // With the default 150, the dampening is 135 and the rate falls linearly from 150 to 15, a
        // tenth of the peak.
        float dampenValue = cameraFlashesRateAfterGoal * 0.9f;
        // Using <= lets the last sample land close to 100 percent before the loop exits.
        while (time <= lightsAnimationDuration)
        {
            timePercent = time / lightsAnimationDuration;
            cameraFlashes.rateOverTime = cameraFlashesRateAfterGoal - dampenValue * timePercent;

            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        animatedLightRenderer.sharedMaterial.SetFloat("_isAnimating", 0.0f);

        glowObject.SetActive(false);
        glowObjectReflection.SetActive(false);

        isPlaying = false;

        // Dampen stanchions blinkage
        if (!isGreen && stanchionsRenderer != null)
        {
            // Brightness drops by one per second, so the stanchions fade out over about one
            // second. This uses an instance material, unlike the shared glow materials.
            float brightness = 1.0f;
            while (brightness > 0f)
            {
                brightness -= Time.deltaTime;
                stanchionsRenderer.material.SetFloat("_LightsBrightness", brightness);

                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Negating X and Z mirrors through the vertical axis, e.g. (5, 2, -10) becomes (-5, 2, 10).
    /// </summary>
    private Vector3 InvertAcrossStadium(Vector3 position)
    {
        position.x = -position.x;
        position.z = -position.z;
        return position;
    }

    /// <summary>
    /// Matches the object's forward and up to the camera's every frame until StopCoroutine ends it.
    /// </summary>
    private IEnumerator BillboardObject(Transform objectTransform)
    {
        while (true)
        {
            objectTransform.LookAt(objectTransform.position + minigamesCamera.transform.rotation * Vector3.forward,
                minigamesCamera.transform.rotation * Vector3.up);

            yield return new WaitForEndOfFrame();
        }
    }
}
