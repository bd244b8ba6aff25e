/*
 * Gives every Renderer on the object and its active children a new copy of its shared material
 * with the given render queue.
 */
using UnityEngine;

public class LDUtils
{
    public static void MoveToRenderQueue(GameObject obj, int renderQueue)
    {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (var render in renderers)
        {
            Material mat = new Material(render.sharedMaterial);
            mat.renderQueue = renderQueue;
            render.material = mat;
        }
    }
}
