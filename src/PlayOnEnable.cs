/*
 * Plays the attached Animation each time the object is enabled; the getter falls back to
 * GetComponent when the serialized reference is unset.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class PlayOnEnable : MonoBehaviour
{
    [SerializeField]
    private Animation animation;
    public Animation CurrentAnimation
    {
        get
        {
            if (animation == null)
            {
                animation = GetComponent<Animation>();
            }
            return animation;
        }
    }
    private void OnEnable()
    {
        CurrentAnimation.Play();
    }
}
