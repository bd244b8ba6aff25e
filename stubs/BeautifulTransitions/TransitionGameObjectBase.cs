// Stand-in for the Beautiful Transitions package's game-object transition: TransitionIn shows the
// object (no animation is drawn here).
using UnityEngine;

namespace FlipWebApps.BeautifulTransitions.Scripts.Transitions.Components.GameObject.AbstractClasses
{
    public class TransitionGameObjectBase : MonoBehaviour
    {
        public void TransitionIn()
        {
            gameObject.SetActive(true);
        }
    }
}
