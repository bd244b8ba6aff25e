/*
 * Pushes the goal-horn flag to shaders as 1 or 0 once in Awake, then each frame publishes this
 * object's screen position, computed after negating its world y and zeroing z, as a global shader
 * vector.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class GoalHornEffectPreviewer : MonoBehaviour
{
    public bool isGoalHornOn;
    private void Awake()
    {
        Shader.SetGlobalFloat("_isGoalHornOn", isGoalHornOn ? 1 : 0);
    }

    void Update()
    {
        if (this.gameObject.activeSelf)
        {
            Vector3 screenPosVec = this.gameObject.transform.position;
            screenPosVec.y *= -1;
            screenPosVec.z = 0;
            Vector4 screenPos = Camera.main.WorldToScreenPoint(screenPosVec);
            Shader.SetGlobalVector( "_PointPosition", screenPos);
        }
    }
}
