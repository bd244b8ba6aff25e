/*
 * Captures an Animator's parameter values and writes them back the next time this component is
 * enabled. SaveAnimatorState must run before the object is disabled. OnEnable then replays the
 * snapshots in the order they were taken and empties the list, so each save is restored only once.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorSaveUtil : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    private List<AnimatorParameter> animatorParameters = new List<AnimatorParameter>();

    private void Awake()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }
    //This function MUST be called in a OnDisable MonoBehaviour function!
    public void SaveAnimatorState()
    {
        // Each call appends to the list. Saving twice before an enable replays both snapshots, and
        // for a repeated name the later value wins.
        foreach(var animatorParameter in animator.parameters)
        {
            AnimatorParameter animParam = new AnimatorParameter(animator, animatorParameter.name, animatorParameter.type);
            animatorParameters.Add(animParam);
        }
    }

    //This function MUST be called in a OnEnabled MonoBehaviour function!
    private void OnEnable()
    {
        foreach (AnimatorParameter animatorParameter in animatorParameters)
        {
            switch (animatorParameter.AnimatorControllerParameterType)
            {
                case AnimatorControllerParameterType.Int:
                    animator.SetInteger(animatorParameter.ParameterName, animatorParameter.IntValue);
                    break;
                case AnimatorControllerParameterType.Float:
                    animator.SetFloat(animatorParameter.ParameterName, animatorParameter.FloatValue);
                    break;
                case AnimatorControllerParameterType.Bool:
                    animator.SetBool(animatorParameter.ParameterName, animatorParameter.BoolValue);
                    break;
            }
        }

        // Because the list is cleared here, an enable with no save before it restores nothing.
        animatorParameters.Clear();
    }
}
