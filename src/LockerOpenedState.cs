/*
 * On entering this animator state, finds a GachaLocker once and caches it, then invokes its
 * OnGachaOpened callback and clears it so it fires only once.
 */
using UnityEngine;

public class LockerOpenedState : StateMachineBehaviour
{
    GachaLocker locker;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        if (locker == null)
        {
            locker = FindObjectOfType<GachaLocker>();
        }
        if (locker.OnGachaOpened != null)
        {
            locker.OnGachaOpened();
            locker.OnGachaOpened = null;
        }
    }
}
