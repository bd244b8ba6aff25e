/*
 * Hides its own GameObject directly, or plays the Animation component's Close clip.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelfHide : MonoBehaviour
{
    public void Close()
    {
        gameObject.SetActive( false );
    }

    public void AnimateClose()
    {
        Animation anim = gameObject.GetComponent<Animation>();
        anim.Play( "Close" );
    }
}
