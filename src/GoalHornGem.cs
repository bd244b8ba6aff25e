/*
 * While this object exists, shaders see a global on-flag and its world position, updated every
 * frame.
 */
using UnityEngine;

public class GoalHornGem : MonoBehaviour
{
    void Awake()
    {
        Shader.SetGlobalFloat("_isGoalHornOn", 1.0f);
    }

    // Update is called once per frame
    void Update()
    {
        Shader.SetGlobalVector("_PointPosition", transform.position);
    }

    private void OnDestroy()
    {
        Shader.SetGlobalFloat("_isGoalHornOn", 0.0f);
    }
}
