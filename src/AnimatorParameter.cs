/*
 * Holds a snapshot of one Animator parameter. The constructor stores the name and type and reads
 * the parameter's current value into the matching Int, Float or Bool property, so AnimatorSaveUtil
 * can write it back later.
 */
using UnityEngine;

public class AnimatorParameter 
{
    public AnimatorParameter (Animator animator, string parameterName, AnimatorControllerParameterType animatorControllerParameterType) 
    {
        AnimatorControllerParameterType = animatorControllerParameterType;
        ParameterName = parameterName;

        // Trigger parameters match no case, so only the name and type are kept and all three value
        // properties stay at their defaults.
        switch (AnimatorControllerParameterType)
        {
            case AnimatorControllerParameterType.Int:
                IntValue = animator.GetInteger(ParameterName);
                break;
            case AnimatorControllerParameterType.Float:
                FloatValue = animator.GetFloat(ParameterName);
                break;
            case AnimatorControllerParameterType.Bool:
                BoolValue = animator.GetBool(ParameterName);
                break;
        }
    }
    
    public AnimatorControllerParameterType AnimatorControllerParameterType 
    { get; set; }
    public string ParameterName 
    { get; set; }
    public int IntValue 
    { get; set; }
    public float FloatValue 
    { get; set; }
    public bool BoolValue 
    { get; set; }
}
