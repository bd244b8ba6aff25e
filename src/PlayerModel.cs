/*
 * Holds a model object and its animator, and reparents it while switching its State between idle
 * and move.
 */
using UnityEngine;

public class PlayerModel
{
    public GameObject obj;
    public Animator animator;

    public PlayerModel(GameObject obj, Animator animator)
    {
        this.obj = obj;
        this.animator = animator;
    }

    public void SetState(Transform parent, bool isMoveState)
    {
        if (animator != null && obj.activeInHierarchy)
        {
            // 4 is the move state and idle uses GoalieGamePlayer.IDLE. Nothing happens without an
            // animator or while the object is inactive.
            int state = isMoveState ? 4 : GoalieGamePlayer.IDLE;
            obj.transform.parent = parent;
            animator.SetInteger(GoalieGamePlayer.STATE, state);
        }
    }
}
