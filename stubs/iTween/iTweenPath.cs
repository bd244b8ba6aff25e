// Stand-in for iTween's path component: the scene fills its nodes (positions relative to the path's
// own object); the path gives them in world space.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    public List<Vector3> nodes = new List<Vector3>();

    public Vector3 GetWorldNode(int index)
    {
        return transform.TransformPoint(nodes[index]);
    }

    public Vector3[] GetWorldNodes()
    {
        var world = new Vector3[nodes.Count];
        for (int i = 0; i < nodes.Count; i++) world[i] = transform.TransformPoint(nodes[i]);
        return world;
    }
}
